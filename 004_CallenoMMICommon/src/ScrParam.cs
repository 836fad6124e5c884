/*
 * Shows and edits CNC system parameters in one browser control, grouping them by the "Subject"
 * entries of a parameter XML file. The constructor reads those groups into GroupParamArray against
 * the schema ps. Soft-key actions, registered by name, pick a group. ShowParamGroup then hands
 * that group to one of four display objects, all of which draw into the single browser
 * OCB_SysParam built in InitComponent. Browser events and key presses go to whichever display is
 * active, and m_HelpName holds the help page that F9 opens. A pitch-error table can also be loaded
 * from an RTL text file, whose measured runs are averaged and written straight into Cnc.Param.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;

using System.IO;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon

{
    /// <summary>
    /// Parameter Screen
    /// </summary>
    public class ScrParam : ScreenBase
    {
        /// <summary>
        /// XML file whose "Subject" elements define the parameter groups; it is read once, in the
        /// constructor.
        /// </summary>
        private string ParamXmlPath = Calleno.MMICommon.Paths.Res.RePath(@"\Common\CallenoParam.Xml");

        private ParamFilter m_ParamGroup;
        /// <summary>
        /// One filter per "Subject" element, in file order. GetParamGroup returns the first one
        /// whose name matches, and ShowMenuParameter opens element 0.
        /// </summary>
        private System.Collections.Generic.List<ParamFilter> GroupParamArray =
            new System.Collections.Generic.List<ParamFilter>();
        /// <summary>
        /// Schema of all parameters. The index lists held by the ParamFilter objects point into
        /// this array, and every display receives it through ParamSpec.
        /// </summary>
        private TParamSpec[] ps = Calleno.OpenCNC.Cnc.Param.GetSchema();

        //-----------------------------------------------------
        // Records
        private string m_HelpName = "";
        /// <summary>
        /// Name of the group shown before the current one. ShowParamGroup compares it with the new
        /// group to decide whether to jump to the first parameter.
        /// </summary>
        private string m_oldGroupName = "";
        /// <summary>
        /// Axis-by-parameter descriptor grid built for the "Error Compensation" group. It stays
        /// null if that group has no 2D indices, and it is handed to the axes display whenever that
        /// group is shown.
        /// </summary>
        private TParamDescriptorZone m_ParamInfo;

        //-----------------------------------------------------
        // Component
        private OCBrowser OCB_SysParam;
        /// <summary>
        /// Progress panel laid over the screen while Load_Rtl_File writes a pitch table.
        /// </summary>
        private Scr_AcqProgress m_FileLoadProgress;

        //-----------------------------------------------------
        //
        private ParamDisplayBase m_ActiveParamDisplay;
        private NormalParamDisplay m_NormalParamDisplay;
        private RBitParamDisplay m_RBitParamDisplay;
        private AxesParamDisplay m_AxesParamDisplay;
        private PitchErrParamDisplay m_PitchErrParamDisplay;

        private int SupportedLangNum = 3; // 語系 (English/Traditional Chinese/Simple Chinese/)

        /// <summary>
        /// The browser and the displays are not made here. InitComponent builds them, so until it
        /// runs, the display fields stay null.
        /// </summary>
        public ScrParam()
        {
            CreateScreen();
            ConstructNormalParamArray();
            InitFenuActionDic();
        }

        /// <summary>
        /// Creates a hidden progress panel at a fixed, relayouted spot and names the screen. The
        /// two panel-learning methods call it again, and each call creates a new progress panel.
        /// </summary>
        private void CreateScreen()
        {
            m_FileLoadProgress = new Scr_AcqProgress();
            m_FileLoadProgress.Parent = this;
            m_FileLoadProgress.Location = Tools.ReLayout.Point(200, 150);
            m_FileLoadProgress.Size = Tools.ReLayout.Size(400, 120);
            m_FileLoadProgress.BackColor = System.Drawing.Color.WhiteSmoke;
            m_FileLoadProgress.Visible = false;

            ScreenName = "ScrParam";
            this.Text = "ScrParam";
        }

        private void ConstructNormalParamArray()
        {
            XmlTextReader XmlParamFilter = new XmlTextReader(
                        Utility.StreamReader(ParamXmlPath, "PARAM_FILE_KEY_PLACEHOLDER"));
            // Setting XmlResolver to null stops the reader from fetching external resources, such
            // as DTDs, that the file references.
            XmlParamFilter.XmlResolver = null;

            while (XmlParamFilter.Read())
            {
                // Only "Subject" start elements make groups. MoveToNextAttribute moves to the
                // element's first attribute, and that attribute's value is taken as the group
                // name.
                if (XmlParamFilter.NodeType == XmlNodeType.Element && XmlParamFilter.Name == "Subject")
                {
                    XmlParamFilter.MoveToNextAttribute();
                    ParamFilter param;

                    // Error Compensation is built with the last argument false and then laid out
                    // by axis: row j of IndexArray2D lists that parameter's schema index for each
                    // axis.
                    if (XmlParamFilter.Value == "Error Compensation")
                    {
                        param = new ParamFilter(ps, ParamXmlPath, XmlParamFilter.Value, false);

                        // 誤差補償的ParamGroup是依Axis排列
                        if (param.IndexArray2D.Count > 0)
                        {
                            // Number of supported axes. SupportAxesID holds 1-based IDs, hence the
                            // minus one below when indexing a row.
                            int AxesSupported = Machine.Axis.SupportAxesName.Count;
                            // Construct Descriptor
                            TParamDescriptorZone Desc = new TParamDescriptorZone(
                                EParamType.SysParam, AxesSupported, param.Paramsize);

                            for (int j = 0; j < param.Paramsize; j++)
                            {
                                for (int i = 0; i < AxesSupported; i++)
                                {
                                    int AxesID = Machine.Axis.SupportAxesID[i] - 1;
                                    // A row shorter than the current axis ID ends the inner loop,
                                    // so that row leaves this axis and every later axis empty.
                                    // Example: a row of 3 entries with supported IDs 1, 2 and 5
                                    // fills columns 0 and 1, then stops at ID 5 (index 4).
                                    if (AxesID >= param.IndexArray2D[j].Count)
                                    { break; }

                                    // Construct ParamInfo
                                    Desc[i, j].LoadParamInfo(ps[param.IndexArray2D[j][AxesID]].No.ToString(),
                                                    ps[param.IndexArray2D[j][AxesID]]);
                                }
                            }
                            m_ParamInfo = Desc;
                        }
                    }
                    else
                    {
                        param = new ParamFilter(ps, ParamXmlPath, XmlParamFilter.Value, true);
                    }

                    // The R-bit group is trimmed after construction but before it is stored, so
                    // every display sees only the trimmed list.
                    if (XmlParamFilter.Value == "PLC R Bit")
                    {
                        RBitParamRangeCheck(param);
                    }
                    GroupParamArray.Add(param);
                }
            }
        }

        /// <summary>
        /// Keeps only parameter numbers 3401 to 3420 in the group's IndexArray and removes the rest
        /// in place.
        /// </summary>
        private void RBitParamRangeCheck(ParamFilter RBitGroup)
        {
            // PLC Bit參數要排除3421以後的參數
            for (int j = 0; j < RBitGroup.IndexArray.Count; j++)
            {
                int paramNo = ps[RBitGroup.IndexArray[j]].No;
                if (paramNo < 3401 || paramNo > 3420)
                {
                    // RemoveAt shifts later items down one place, so j steps back to examine the
                    // item that moved into slot j. Example: for numbers 3400 and 3401, 3400 is
                    // removed at j=0, then j returns to 0 and 3401 is checked and kept.
                    RBitGroup.IndexArray.RemoveAt(j);
                    j--;
                }
            }
        }

        ///////////////////////////////////////////////////////
        // Action Process Start
        private void InitFenuActionDic()
        {
            // The base ProcessAction looks up each of these names when a soft key sends it. Both
            // exit names share ExitFenuSpace.
            AddAction("ShowMenuParameter", ShowMenuParameter);
            AddAction("DoShowEndUser", DoShowEndUser);
            AddAction("DoShowService", DoShowService);
            AddAction("DoShowMaker", DoShowMaker);
            AddAction("DoShowErrorCompensation", DoShowErrorCompensation);
            AddAction("DoShowPitchTable", DoShowPitchTable);
            AddAction("DoGoToHome", DoGoToHome);

            AddAction("DoShowPrev10Point", DoShowPrev10Point);
            AddAction("DoShowNext10Point", DoShowNext10Point);
            AddAction("DoLoadPitchTableFile", DoLoadPitchTableFile);

            AddAction("DoGotoParameter", DoGotoParameter);

            AddAction("DoFiveAxis", DoFiveAxis);
            AddAction("DoShowElectronic", DoShowElectronic);
            AddAction("DoExitConnectRemoteServer", ExitFenuSpace);
            AddAction("DoExitConnectKernelServer", ExitFenuSpace);

            AddAction("DoShowPLCRbit", DoShowPLCRbit);

        }

        /// <summary>
        /// Handles action names built from a group name instead of listed in the action table. The
        /// prefix test ignores case, but the group name keeps its original case.
        /// </summary>
        private void ProcessDefault(ActionEventArgs e)
        {
            if (e.Action.ToUpper().StartsWith("CUSTOMPARAM_"))
            {
                // Example: "CustomParam_End User" gives group "End User" and help page
                // "HelpParamEndUser.htm". An unknown name shows a message, and the null group
                // falls back to the normal display.
                string GroupName = e.Action.Substring("CUSTOMPARAM_".Length);

                OCB_SysParam.BringToFront();
                ShowParamGroup(GetParamGroup(GroupName));
                m_HelpName = "HelpParam" + GroupName.Replace(" ", "") + ".htm";
            }
        }

        private void ShowMenuParameter(object sender, System.EventArgs e)
        {
            RaiseSwitchScreen(this, false);
            m_oldGroupName = "";
            // Opens the first group read from the XML. The switch then picks its help page; two
            // group names map to pages that don't follow the "HelpParam" plus name-without-spaces
            // rule.
            string GroupName = GroupParamArray[0].GroupName;
            ShowParamGroup(GetParamGroup(GroupName));

            switch (GroupName)
            {
                case "Pitch Error":
                    m_HelpName = "HelpParamPitchTable.htm";
                    break;
                case "Calleno":
                    m_HelpName = "HelpParamElectronic.htm";
                    break;
                default:
                    m_HelpName = "HelpParam" + GroupName.Replace(" ", "") + ".htm";
                    break;
            }
        }

        private void DoShowEndUser(object sender, System.EventArgs e)
        {
            RaiseSwitchScreen(this, false);
            ShowParamGroup(GetParamGroup("End User"));
            m_HelpName = "HelpParamEndUser.htm";
        }
        private void DoShowService(object sender, System.EventArgs e)
        {
            ShowParamGroup(GetParamGroup("Service"));
            m_HelpName = "HelpParamService.htm";
        }

        private void DoShowMaker(object sender, System.EventArgs e)
        {
            ShowParamGroup(GetParamGroup("Maker"));
            m_HelpName = "HelpParamMaker.htm";
        }

        private void DoShowErrorCompensation(object sender, System.EventArgs e)
        {
            ShowParamGroup(GetParamGroup("Error Compensation"));
            m_HelpName = "HelpParamErrorCompensation.htm";
        }

        /// <summary>
        /// After the pitch table is shown, its display is also reset to the home axis.
        /// </summary>
        private void DoShowPitchTable(object sender, System.EventArgs e)
        {
            ShowParamGroup(GetParamGroup("Pitch Error"));
            if (m_PitchErrParamDisplay != null)
            {
                m_PitchErrParamDisplay.GoToAxisHome();
            }
            m_HelpName = "HelpParamPitchTable.htm";
        }

        private void DoGoToHome(object sender, System.EventArgs e)
        {
            if (m_PitchErrParamDisplay != null)
            {
                m_PitchErrParamDisplay.GoToAxisHome();
            }
        }

        /// <summary>
        /// Paging acts on the pitch display object whenever InitComponent has created it, even if
        /// another group is on screen.
        /// </summary>
        private void DoShowPrev10Point(object sender, System.EventArgs e)
        {
            if (m_PitchErrParamDisplay != null)
            {
                m_PitchErrParamDisplay.ShowPrev10Point();
            }
        }

        private void DoShowNext10Point(object sender, System.EventArgs e)
        {
            if (m_PitchErrParamDisplay != null)
            {
                m_PitchErrParamDisplay.ShowNext10Point();
            }
        }

        /// <summary>
        /// Asks for an .RTL file on the parameter device, then tries to load it with each supported
        /// text encoding until one parse succeeds.
        /// </summary>
        private void DoLoadPitchTableFile(object sender, System.EventArgs e)
        {
            DialogResult result =
                FileDialogBox.ShowOpen(
                    ResMap.Lookup("Fenu::Parameter::ShowPitchTable::LoadFile"), MMIApi.GetParamExternalDevice(),
                    "*.RTL"
                );

            if (result == DialogResult.OK)
            {
                string FILE_NAME = FileDialogBox.SelectedDirPath + "\\" + FileDialogBox.SelectedFileName;

                if (!System.IO.File.Exists(FILE_NAME))
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Msg_FileNotFound"), ResMap.Lookup("Fenu::Parameter::ShowPitchTable::LoadFile"));
                    CustomApi.Fbr_FunctionKey.LinkTo("..");
                    OCB_SysParam.SetFocusFirst();
                    return;
                }

                bool state = false;

                // Tries code page 0 (the system default) first, then 950, then 936. A wrong
                // encoding can garble the localized axis keyword, so isMatchString fails, the
                // parse returns false and the next code page is tried.
                for (int lang = 0; lang < SupportedLangNum; lang++)
                {
                    switch (lang)
                    {
                        case 0:
                            state = Load_Rtl_File(FILE_NAME, 0);
                            break;
                        case 1:
                            state = Load_Rtl_File(FILE_NAME, 950);
                            break;
                        case 2:
                            state = Load_Rtl_File(FILE_NAME, 936);
                            break;
                    }

                    if (state)
                    {
                        break;
                    }
                }

                // All attempts returned false. Every false return in Load_Rtl_File comes before
                // its first parameter write, so a rejected file leaves Cnc.Param as it was.
                if (!state)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::LoadPitchFileError"),
                        ResMap.Lookup("Fenu::Parameter::ShowPitchTable::LoadFile"));
                }

                // The progress panel is hidden here rather than in Load_Rtl_File, so it stays up
                // across retries.
                m_FileLoadProgress.Visible = false;
                m_FileLoadProgress.SendToBack();
            }
            OCB_SysParam.SetFocusFirst();
        }

        /// <summary>
        /// Asks for a parameter number and shows the first group, in GroupParamArray order, that
        /// contains it.
        /// </summary>
        private void DoGotoParameter(object sender, System.EventArgs e)
        {
            DialogResult result = InputBox.Show(ResMap.Lookup("MMI::Parameter::InputNo."), ResMap.Lookup("MMI::Parameter::Title"), "");
            if (result == DialogResult.OK && InputBox.InputValue != null && InputBox.InputValue.Length > 0)
            {
                int paramID;
                int ret = 0;
                try
                {
                    // A parse failure is caught below and reported with the same message as a
                    // number that no group holds.
                    paramID = Utility.IntParse(InputBox.InputValue);

                    // Search all ParamGroup
                    for (int i = 0; i < GroupParamArray.Count; i++)
                    {
                        if (GroupParamArray[i].isParamExist(paramID))
                        {
                            ScrollToParam(GroupParamArray[i], paramID);
                            ret = 1;
                            m_ParamGroup = GroupParamArray[i];
                            break;
                        }
                    }
                }
                catch
                {
                    ret = -1;
                }
                if (ret != 1)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::No.NotExist"));
                }
            }
            OCB_SysParam.Focus();
        }

        private void DoFiveAxis(object sender, System.EventArgs e)
        {
            ShowParamGroup(GetParamGroup("FiveAxis"));
            m_HelpName = "HelpParamFiveAxis.htm";
        }

        private void DoShowElectronic(object sender, System.EventArgs e)
        {
            ShowParamGroup(GetParamGroup("Calleno"));
            m_HelpName = "HelpParamElectronic.htm";
        }

        private void ExitFenuSpace(object sender, System.EventArgs e)
        {
            // Both exit actions switch screens only when isNewMMI is false; otherwise they do
            // nothing.
            if (!Machine.isNewMMI)
            {
                RaiseSwitchScreen(this, false);

            }
        }

        private void DoShowPLCRbit(object sender, System.EventArgs e)
        {
            RaiseSwitchScreen(this, false);
            ShowParamGroup(GetParamGroup("PLC R Bit"));
            OCB_SysParam.Focus();
        }

        //------------------------------------------------------------------
        //
        public override void SetChildFocus()
        {
            if (m_ActiveParamDisplay != null)
            {
                m_ActiveParamDisplay.Focus();
            }
        }

        public void SiblingPanelLearning(System.Windows.Forms.Panel LearnPanel)
        {
            //We are not its children
            this.Location = LearnPanel.Location;
            this.Size = LearnPanel.Size;
            CreateScreen();
            PreLoad();
        }

        public void ParentPanelLearning(System.Windows.Forms.Panel LearnPanel)
        {
            // Same as SiblingPanelLearning, but placed at the origin because this screen sits
            // inside the panel.
            this.Location = Tools.ReLayout.Point(0, 0);
            this.Size = LearnPanel.Size;
            CreateScreen();
            PreLoad();
        }

        public override void ProcessAction(
            object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            try
            {
                // ProcessDefault runs before the base action table, so a CUSTOMPARAM_ action works
                // with no table entry. Any exception from either call is shown as a fixed message
                // box.
                ProcessDefault(e);
                base.ProcessAction(sender, e);
            }
            catch
            {
               ShowMessageBox.Show("Error: ScrParam => ProcessAction");
            }
        }

        public override void ScreenKeyDown(object sender, KeyEventArgs e)
        {
            // The active display sees each key first. Only keys it leaves unhandled reach the F9
            // help check.
            if (m_ActiveParamDisplay != null)
            {
                m_ActiveParamDisplay.OnKeyDown(e);
                if (e.Handled)
                {
                    return;
                }
            }

            if (e.KeyData == Keys.F9)
            {
                // An empty m_HelpName, as before any group action has set it, falls back to the
                // general parameter help page.
                if (m_HelpName.Length != 0)
                {
                    RaiseShowHelp(this, new CncHelpEventArgs(m_HelpName, ""));
                }
                else
                {
                    RaiseShowHelp(this,
                        new CncHelpEventArgs("HelpParameter.htm", ""));
                }
            }
        }

        public override void On_Load(object sender, EventArgs e)
        {
        }

        public override void On_Show(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            PutMainTitle(ResMap.Lookup("MMI::Parameter::Title"));

            if (m_ActiveParamDisplay != null)
            {
                // When no groups were read from the XML, the display's group and schema are
                // cleared before it is shown.
                if (GroupParamArray.Count <= 0)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::NoParamGroup"), ResMap.Lookup("MMI::NoParamGroup"));
                    m_ActiveParamDisplay.ParamGroup = null;
                    m_ActiveParamDisplay.ParamSpec = null;
                }
                m_ActiveParamDisplay.Show();
            }
        }

        public override void On_Hide(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            // Nothing is hidden when no display has been chosen yet.
            if (m_ActiveParamDisplay != null)
            {
                m_ActiveParamDisplay.Hide();
            }
        }

        public override void InitComponent()
        {
            // Builds the browser and the four displays only once, guarded by isLoaded. All four
            // displays share OCB_SysParam, each with its own layout XML, and ShowParamGroup
            // decides which one drives it.
            if (isLoaded == false)
            {
                // 參數表
                OCB_SysParam = new OCBrowser();
                AddBrowserControlIntoScreen(OCB_SysParam);
                #region -- OCB_SysParam --
                OCB_SysParam.HStretch = Tools.ReLayout.HStretch;
                OCB_SysParam.VStretch = Tools.ReLayout.VStretch;
                OCB_SysParam.Size = new System.Drawing.Size(this.Width, this.Height);
                OCB_SysParam.Text = "OCB_SysParam";
                OCB_SysParam.OnFocusChanged +=
                    new Calleno.OpenCNC.Forms.OCBrowser.BrowserEventHandler(OCB_SysParam_OnFocusChanged);
                OCB_SysParam.OnRequestEdit +=
                    new Calleno.OpenCNC.Forms.OCBrowser.RequestEditEventHandler(OCB_SysParam_OnRequestEdit);
                OCB_SysParam.OnEditorClose +=
                    new Calleno.OpenCNC.Forms.OCBrowser.EditorCloseEventHandler(OCB_SysParam_OnEditorClose);
                OCB_SysParam.OnErrorMessage +=
                    new Calleno.OpenCNC.Forms.OCBrowser.ErrorMessageEventHandler(OCB_SysParam_OnErrorMessage);
                OCB_SysParam.OnHintChanged +=
                    new OCBrowser.HintChangedEventHandler(OCB_SysParam_OnHintChanged);

                OCB_SysParam.RefreshEnabled = false;
                OCB_SysParam.BringToFront();

                m_NormalParamDisplay = new NormalParamDisplay(
                    Paths.Res.RePath("\\Common\\AppData\\SysParam.xml"), OCB_SysParam);
                m_RBitParamDisplay = new RBitParamDisplay(
                    Paths.Res.RePath("\\Common\\AppData\\SysParam_RBit.xml"), OCB_SysParam);
                m_AxesParamDisplay = new AxesParamDisplay(
                    Paths.Res.RePath("\\Common\\AppData\\SysParam_Axes.xml"), OCB_SysParam);
                m_PitchErrParamDisplay = new PitchErrParamDisplay(
                    Paths.Res.RePath("\\Common\\AppData\\SysParam_PitchError.xml"), OCB_SysParam);
                #endregion

                On_Load(this, null);
            }
        }

        #region -- OCBrowser Event handler --

        private void OCB_SysParam_OnFocusChanged(
            object sender, OCBrowser.BrowserEventArgs e)
        {
            if (m_ActiveParamDisplay != null)
            {
                m_ActiveParamDisplay.OnFocusChanged(e);
            }
        }

        /// <summary>
        /// Decides who may edit a browser cell: the "All" group checks rights per parameter, and
        /// other groups ask the active display. A refusal still raises the input line but marks the
        /// event handled, so the browser does not edit.
        /// </summary>
        private void OCB_SysParam_OnRequestEdit(
            object sender, OCBrowser.RequestEditEventArgs e)
        {
            if (m_ActiveParamDisplay == null)
            {
                return;
            }

            if (m_ActiveParamDisplay.ParamGroup.GroupName == "All")
            {
                if (!FindAndCheckEditAuthority())
                {
                    RaiseReadInputLine(this, this);
                    e.bHandled = true;
                    return;
                }
            }
            else
            {
                if (!m_ActiveParamDisplay.OnRequestEdit())
                {
                    RaiseReadInputLine(this, this);
                    e.bHandled = true;
                    return;
                }
            }

            // When ParamInfo is set, the value is typed into the input line, then written both
            // into the browser cell and through SetCurrentParam. An empty entry changes nothing
            // but still marks the event handled. Without ParamInfo, the event is left unhandled
            // for the browser.
            if (m_ActiveParamDisplay.ParamInfo != null)
            {
                RaiseReadInputLine(this, this);
                if (InputLineValue.Length > 0)
                {
                    OCB_SysParam.ComponentProperty[e.ComponentName + ".Value"] = InputLineValue;
                    m_ActiveParamDisplay.SetCurrentParam(OCB_SysParam.ComponentProperty[e.ComponentName + ".Value"]);
                }
                e.bHandled = true;
            }
        }
        /// <summary>
        /// Finds which group owns the parameter in the focused row and checks the "Edit" + group +
        /// "Param" right for it.
        /// </summary>
        private bool FindAndCheckEditAuthority()
        {
            string subjectName = "";
            // The number between '[' and the final character of the focused name is taken as the
            // row. Example: a name ending "[4]" gives row 4, whose Lab_ParamNo caption holds the
            // parameter number.
            int Index = m_FocusComponent.IndexOf("[");
            int Focus = Utility.FastIntParse(m_FocusComponent.Substring(Index + 1, m_FocusComponent.Length - Index - 2));
            int paramId = Utility.FastIntParse(OCB_SysParam.ComponentProperty["ParamGrid.Lab_ParamNo[" + Focus.ToString() + "].Caption"]);

            // Search all ParamGroup
            for (int i = 1; i < GroupParamArray.Count; i++)
            {
                // The search starts at index 1, so group 0 is never chosen. If no group holds the
                // number, subjectName stays empty and the right checked is "EditParam".
                if (GroupParamArray[i].isParamExist(paramId))
                {
                    subjectName = GroupParamArray[i].GroupName;
                    break;
                }
            }
            return AuthoManager.CheckActionValid("Edit" + subjectName + "Param");
        }

        private void OCB_SysParam_OnEditorClose(
            object sender, OCBrowser.EditorCloseEventArgs e)
        {
            if (m_ActiveParamDisplay != null)
            {
                m_ActiveParamDisplay.OnEditorClose();
            }
        }

        private void OCB_SysParam_OnErrorMessage(
            object sender, OCBrowser.ErrorMessageEventArgs e
            )
        {
            // Marks the error handled and shows it by message ID, then gives focus back to the
            // browser.
            OnErrorMessage(e);
            OCB_SysParam.Focus();
        }

        private void OCB_SysParam_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            if (m_ActiveParamDisplay != null)
            {
                // The hint text comes from the active display, not from the event arguments.
                RaisePutHint(this, new HintEventArgs(m_ActiveParamDisplay.OnHintChanged()));
            }
        }

        private void OnErrorMessage(OCBrowser.ErrorMessageEventArgs e)
        {
            e.bHandled = true;
            ShowMessageBox.Show(e.ErrorMessageID, ResMap.Lookup("OCBrowser::WarningMsgBoxTitle"));
        }

        /// <summary>
        /// RaisePutHint
        /// </summary>
        private void PutHint(object sender, HintEventArgs e)
        {
            RaisePutHint(this, e);
        }

        /// <summary>
        /// RaiseShowMessage
        /// </summary>
        private void ShowHelp(object sender, CncHelpEventArgs e)
        {
            RaiseShowHelp(this, e);
        }
        #endregion


        /// <summary>
        /// Call by soft menu
        /// </summary>
        public void ScrollToParam(string XmlFile, string subjectName, int ParamNo)
        {
            // Builds a fresh filter from the given XML instead of using GroupParamArray. An empty
            // subject name gives a filter over the whole schema.
            LoadParameter(XmlFile, subjectName);
            ScrollToParam(m_ParamGroup, ParamNo);
        }

        public void SetParamGroup(ParamFilter Group)
        {
            // Shows a caller-supplied group only when its bParamGroupExist flag is set; otherwise
            // it just reports the missing group.
            if (!Group.bParamGroupExist)
            {
                ShowMessageBox.Show(Group.GroupName + " " + ResMap.Lookup("MMI::NoParamGroup"),
                    ResMap.Lookup("MMI::NoParamGroup"));
                return;
            }

            ShowParamGroup(Group);
        }

        private void LoadParameter(string XmlFile, string subjectName)
        {
            if (subjectName.Length == 0)
            {
                m_ParamGroup = new ParamFilter(ps);
                return;
            }
            m_ParamGroup = new ParamFilter(ps, XmlFile, subjectName, true);
        }

        private void ScrollToParam(ParamFilter Group, int ParamNo)
        {
            ShowParamGroup(Group);
            if (m_ActiveParamDisplay != null)
            {
                m_ActiveParamDisplay.JumpToParamNo(ParamNo);
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on GroupName, where the first match wins. A missing name
        /// shows a message and returns null, which ShowParamGroup turns into showing the normal
        /// display.
        /// </summary>
        private ParamFilter GetParamGroup(string groupName)
        {
            for (int i = 0; i < GroupParamArray.Count; i++)
            {
                ParamFilter pgroup = GroupParamArray[i];
                if (pgroup.GroupName == groupName)
                {
                    return pgroup;
                }
            }
            ShowMessageBox.Show(
                groupName + " " + ResMap.Lookup("MMI::Parameter::NoParamGroup"), ResMap.Lookup("MMI::Parameter::NoParamGroup"));
            return null;
        }

        private void ShowParamGroup(ParamFilter paramGroup)
        {

            // For null, the normal display is shown with whatever group and schema it last had;
            // m_ParamGroup is left unchanged.
            if (paramGroup == null)
            {
                m_ActiveParamDisplay = m_NormalParamDisplay;
                m_ActiveParamDisplay.Show();
                return;
            }

            // A group without its exist flag is ignored entirely, so nothing changes on screen.
            if (paramGroup.bParamGroupExist)
            {
                if (m_ParamGroup != null)
                {
                    m_oldGroupName = m_ParamGroup.GroupName;
                }

                m_ParamGroup = paramGroup;

                switch (paramGroup.GroupName)
                {
                    case "PLC R Bit":
                        m_ActiveParamDisplay = m_RBitParamDisplay;
                        break;
                    case "Error Compensation":
                        m_ActiveParamDisplay = m_AxesParamDisplay;
                        // The axes display also needs the descriptor grid that
                        // ConstructNormalParamArray built for this group.
                        m_ActiveParamDisplay.ParamInfo = m_ParamInfo;
                        break;
                    case "Pitch Error":
                        m_ActiveParamDisplay = m_PitchErrParamDisplay;
                        break;
                    default:
                        m_ActiveParamDisplay = m_NormalParamDisplay;
                        break;
                }

                m_ActiveParamDisplay.ParamGroup = paramGroup;
                m_ActiveParamDisplay.ParamSpec = ps;

                m_ActiveParamDisplay.Show();

                // Jumps to the first parameter only when switching to a different group, so
                // reopening the same group keeps the scroll position. Example: End User then
                // Service jumps, but Service then Service does not.
                if (m_oldGroupName != m_ParamGroup.GroupName)
                {
                    m_ActiveParamDisplay.JumpToFirstParam();
                }
            }
        }

        private bool Load_Rtl_File(string FILE_NAME, int codepage)
        {
            m_FileLoadProgress.UpdateProgress(0);
            m_FileLoadProgress.Visible = true;
            m_FileLoadProgress.BringToFront();
            m_FileLoadProgress.Update();
            //
            int data_count = 100;
            int col_max = 0;
            int cnt = 0;
            int axis_id = 0;
            int run_max = 0;
            double cor_value = 0;
            double total = 0;
            double completed_count = 0;
            string res;
            // parse_step is the section expected next, and parse_state is the last section found.
            // Lines that don't match the expected section are skipped, so other text may sit
            // between sections.
            int parse_step = 1;
            int parse_state = 0;

            string[] VE;
            double[] data_pos = new double[data_count];
            double[] data_neg = new double[data_count];

            StreamReader f = null;
            try
            {
                f = new StreamReader(FILE_NAME, System.Text.Encoding.GetEncoding(codepage));
                while ((res = f.ReadLine()) != null)
                {
                    VE = SeparateString(res);
                    // Blank lines have no words and are skipped.
                    if (VE[0] == null)
                    {
                        continue;
                    }

                    switch (parse_step)
                    {
                        case 1:
                            // The header needs FILE TYPE RTL as its first three words; every line
                            // before it is ignored.
                            if (VE[0] == "FILE" && VE[1] == "TYPE" && VE[2] == "RTL")
                            {
                                parse_state = 1;
                                parse_step = 2;
                            }
                            break;
                        case 2:
                            if (VE[0] == "TARGET-COUNT")
                            {
                                if (parse_state != 1)
                                {
                                    return false;
                                }
                                col_max = Utility.IntParse(VE[1]);
                                parse_state = 2;
                                parse_step = 3;
                            }
                            break;
                        case 3:
                            if (VE[0] == "TARGETS")
                            {
                                if (parse_state != 2)
                                {
                                    return false;
                                }
                                parse_state = 3;
                                parse_step = 4;
                            }
                            break;
                        case 4:
                            // The first line after TARGETS that starts with a digit sets cor_value
                            // to its second number minus its first; for example, "0 10.5" gives
                            // 10.5. Later target lines are skipped while step 5 looks for the axis
                            // keyword.
                            if (VE[0][0] >= '0' && VE[0][0] <= '9')
                            {
                                if (parse_state != 3)
                                {
                                    return false;
                                }
                                cor_value = Convert.ToDouble(VE[1]) - Convert.ToDouble(VE[0]);
                                parse_state = 4;
                                parse_step = 5;
                            }
                            break;
                        case 5:
                            // The axis keyword may be English or one of two localized forms. The
                            // next word is mapped to an axis ID, and a negative ID is rejected
                            // later.
                            if (isMatchString(VE[0], "AXIS"))
                            {
                                if (parse_state != 4)
                                {
                                    return false;
                                }
                                axis_id = Machine.Axis.GetID(VE[1]);
                                parse_state = 5;
                                parse_step = 6;
                            }
                            break;
                        case 6:
                            if (VE[0] == "RUN-COUNT")
                            {
                                if (parse_state != 5)
                                {
                                    return false;
                                }
                                run_max = Utility.IntParse(VE[1]);
                                parse_state = 6;
                                parse_step = 7;
                            }
                            break;
                        case 7:
                            if (VE[0] == "RUN" && VE[1] == "TARGET" && VE[2] == "DATA")
                            {
                                if (parse_state != 6)
                                {
                                    return false;
                                }
                                parse_state = 7;
                                parse_step = 8;
                            }
                            break;
                        case 8:
                            if (VE[0][0] >= '0' && VE[0][0] <= '9')
                            {
                                // A data line holds the run number, a 1-based target number and a
                                // deviation. Odd runs add to data_pos and even runs to data_neg,
                                // subtracting each value. Example: runs 1 and 3 at target 2 with 4
                                // and 6 give data_pos[1] = -10.
                                if (Utility.IntParse(VE[0]) % 2 == 1)
                                {
                                    data_pos[Utility.IntParse(VE[1]) - 1] = data_pos[Utility.IntParse(VE[1]) - 1] - 1 * Convert.ToDouble(VE[2]);
                                }
                                else
                                {
                                    data_neg[Utility.IntParse(VE[1]) - 1] = data_neg[Utility.IntParse(VE[1]) - 1] - 1 * Convert.ToDouble(VE[2]);
                                }
                                cnt++;
                                parse_state = 8;
                            }
                            else
                            {
                                // The first line that doesn't start with a digit ends the data,
                                // and at least one data line must come before it. Step 9 has no
                                // case, so every later line is ignored.
                                if (parse_state != 8)
                                {
                                    return false;
                                }
                                parse_state = 9999;
                                parse_step = 9;
                            }
                            break;
                    }
                }
                f.Close();
                // A file that ends while still in the data or in an earlier section fails.
                if (parse_state != 9999)
                {
                    return false;
                }

                // Allows at most 99 targets, and every run must give one line per target: 20
                // targets and 4 runs need exactly 80 data lines. With cnt at least 1 and run_max
                // positive, this leaves col_max at least 1 for the reads below.
                if (col_max > 99 || col_max * run_max != cnt)
                {
                    return false;
                }

                if (axis_id < 0)
                {
                    return false;
                }

                if (run_max <= 0)
                {
                    return false;
                }

                // Progress denominator: 100 scaling steps, 200 clearing steps and col_max+1
                // writes, divided by 100 to give percent. Example: col_max 20 gives total 3.2, and
                // the last update shows 320 / 3.2 = 100.
                total = data_count + 200 + col_max;
                total = total / 100;
                // Stores the magnitude of cor_value times 1000; for example, -10.5 gives 10500.
                // Convert.ToInt32 rounds to the nearest integer.
                if (cor_value > 0)
                {
                    Cnc.Param[1321 + axis_id] = Convert.ToInt32(cor_value * 1000);
                }
                else
                {
                    Cnc.Param[1321 + axis_id] = Convert.ToInt32(cor_value * -1.0 * 1000);
                }
                // Stores 50 for fewer than 50 targets; otherwise 1 or 100, depending on the sign
                // of cor_value, matching which write pattern is used below.
                if (col_max < 50)
                {
                    Cnc.Param[1341 + axis_id] = 50;
                }
                else
                {
                    if (cor_value > 0)
                    {
                        Cnc.Param[1341 + axis_id] = 1;
                    }
                    else
                    {
                        Cnc.Param[1341 + axis_id] = 100;
                    }
                }
                // Averages each sum over the run_max/2 runs of one direction and rescales by
                // precision: case 1 multiplies by 10, case 2 by 1, case 3 by 0.1. Example: run_max
                // 4 and sum -10 give -50, -5 or -0.5. Any other precision leaves the sums
                // unscaled.
                switch (Machine.Param.CtrlPrecision)
                {
                    case 1:
                        for (int i = 0; i < data_count; i++)
                        {
                            data_pos[i] = data_pos[i] / (run_max / 2.0 / 10);
                            data_neg[i] = data_neg[i] / (run_max / 2.0 / 10);

                            m_FileLoadProgress.UpdateProgress(Convert.ToInt32(completed_count / total));
                            completed_count++;
                            m_FileLoadProgress.Update();
                        }
                        break;
                    case 2:
                        for (int i = 0; i < data_count; i++)
                        {
                            data_pos[i] = data_pos[i] / (run_max / 2.0);
                            data_neg[i] = data_neg[i] / (run_max / 2.0);

                            m_FileLoadProgress.UpdateProgress(Convert.ToInt32(completed_count / total));
                            completed_count++;
                            m_FileLoadProgress.Update();
                        }
                        break;
                    case 3:
                        for (int i = 0; i < data_count; i++)
                        {
                            data_pos[i] = data_pos[i] / (run_max / 2.0 * 10);
                            data_neg[i] = data_neg[i] / (run_max / 2.0 * 10);

                            m_FileLoadProgress.UpdateProgress(Convert.ToInt32(completed_count / total));
                            completed_count++;
                            m_FileLoadProgress.Update();
                        }
                        break;
                }
                // Copies the last positive-direction point one slot past the table, because the
                // write loop runs to col_max inclusive; data_neg gets no such copy.
                data_pos[col_max] = data_pos[col_max - 1];

                // Clears this axis's 200 slots from 8001 + axis_id*200, so points not rewritten
                // below read as zero.
                for (int i = 0; i < 200; i++)
                {
                    Cnc.Param[8001 + axis_id * data_count * 2 + i] = 0;

                    m_FileLoadProgress.UpdateProgress(Convert.ToInt32(completed_count / total));
                    completed_count++;
                    m_FileLoadProgress.Update();
                }

                // A positive cor_value writes ascending from 8050 (fewer than 50 targets) or 8001,
                // with data_neg 100 slots further on; a negative cor_value writes descending.
                // Example: axis_id 1, col_max 20 and cor_value > 0 put data_pos in 8250..8270 and
                // data_neg in 8350..8370; with cor_value < 0, data_pos goes to 8350 down to 8330
                // and data_neg to 8250 down to 8230.
                for (int i = 0; i <= col_max; i++)
                {
                    if (cor_value > 0)
                    {
                        if (col_max < 50)
                        {
                            Cnc.Param[8050 + axis_id * data_count * 2 + i] = Convert.ToInt32(data_pos[i]);
                            Cnc.Param[8050 + axis_id * data_count * 2 + 100 + i] = Convert.ToInt32(data_neg[i]);
                        }
                        else
                        {
                            Cnc.Param[8001 + axis_id * data_count * 2 + i] = Convert.ToInt32(data_pos[i]);
                            Cnc.Param[8001 + axis_id * data_count * 2 + 100 + i] = Convert.ToInt32(data_neg[i]);
                        }
                    }
                    else
                    {
                        if (col_max < 50)
                        {
                            Cnc.Param[8150 + axis_id * data_count * 2 - i] = Convert.ToInt32(data_pos[i]);
                            Cnc.Param[8050 + axis_id * data_count * 2 - i] = Convert.ToInt32(data_neg[i]);
                        }
                        else
                        {
                            Cnc.Param[8200 + axis_id * data_count * 2 - i] = Convert.ToInt32(data_pos[i]);
                            Cnc.Param[8100 + axis_id * data_count * 2 - i] = Convert.ToInt32(data_neg[i]);
                        }
                    }

                    m_FileLoadProgress.UpdateProgress(Convert.ToInt32(completed_count / total));
                    completed_count++;
                    m_FileLoadProgress.Update();
                }
                return true;
            }
            finally
            {
                // The finally block closes the reader on every exit, including the early false
                // returns.
                if (f != null)
                {
                    f.Close();
                }
            }
        }
        /// <summary>The words of an RTL line (blank, tab or comma separated); missing words are null.</summary>
        private static string[] SeparateString(string szLine)
        {
            // Eight slots: a longer line keeps only its first eight words, and a shorter one
            // leaves trailing nulls, so checks such as VE[1] == "TYPE" fail rather than throw.
            string[] VE = new string[8];
            string[] words = szLine.Split(new char[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
            Array.Copy(words, VE, Math.Min(words.Length, VE.Length));
            return VE;
        }
        private bool isMatchString(string sourceSTR, string targetSTR)
        {
            bool retVal = false;
            // "AXIS" is the only known target; any other target string returns false.
            switch (targetSTR)
            {
                case "AXIS":
                    if (sourceSTR == "AXIS" || sourceSTR == "軸向" || sourceSTR == "轴")
                    {
                        retVal = true;
                    }
                    break;
            }
            return retVal;

        }
    }
}

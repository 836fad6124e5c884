/*
 * Edits two levels of the HSHP quick parameters, Cnc.PrecisionRecord.QuickLV1 and QuickLV9,
 * through one OCBrowser page loaded from HSHPQuickParam.xml. InitComponent builds the browser,
 * wires its events and runs On_Load once, which sets the input ranges of parameters 401, 404, 407
 * and 408 from the CNC schema. On_Show then fills labels and values and turns browser refresh on,
 * and On_Hide turns it off again. An edit passes through OnFocusChanged, which records the focused
 * field, then OnRequestEdit, which checks permission and saves the old text, then OnEditorClose,
 * which checks the new value against the same row of the other level and writes it into the
 * record. RestoreQuickHSHPDefault resets the CNC defaults and refills the page the way On_Show
 * does.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class Scr_HSHPQuickParameter : ScreenBase
    {
        /// <summary>
        /// The single browser that hosts every label and input of this screen; it is null until
        /// InitComponent creates it, which is why OnResize checks it.
        /// </summary>
        OCBrowser OCB_HSHP_QuickParameter;
        /// <summary>
        /// Component name of the focused browser field, such as SpeedParamGrid.Inp_ParamLv1[2], set
        /// by OCB_HSHP_QuickParameter_OnFocusChanged; FocusComponentValue, the editor-close switch
        /// and CheckInputValueVaild all key on it.
        /// </summary>
        string FocusField;
        /// <summary>
        /// Reads or writes the .Value property of whichever component FocusField names, so it
        /// follows focus rather than one fixed field.
        /// </summary>
        string FocusComponentValue
        {
            get
            {
                return OCB_HSHP_QuickParameter.ComponentProperty[FocusField + ".Value"];
            }
            set
            {
                OCB_HSHP_QuickParameter.ComponentProperty[FocusField + ".Value"] = value;
            }
        }

        #region çºé¢æ­¸å±¬
        /// <summary>
        /// Takes the panel's location and size, placing this screen over a panel that shares its
        /// parent.
        /// </summary>
        public void SiblingPanelLearning(Panel LearnPanel)
        {
            Location = LearnPanel.Location;
            Size = LearnPanel.Size;
        }

        /// <summary>
        /// Starts at the origin with the panel's size, so the screen fills the panel when placed
        /// inside it.
        /// </summary>
        public void ParentPanelLearning(Panel LearnPanel)
        {
            this.Location = ReLayout.Point(0, 0);
            this.Size = LearnPanel.Size;
        }
        #endregion çºé¢æ­¸å±¬

        #region éä»¶äºä»¶
        /// <summary>
        /// Runs once from InitComponent, with null event args, and so comes before any On_Show.
        /// </summary>
        public override void On_Load(object sender, EventArgs e)
        {
            //Load variable range
            string Range401 = "";
            string Range404 = "";
            string Range407 = "";
            string Range408 = "";

            // Each matched parameter number gives an InputRange text of the form LBound~UBound,
            // for example 0~100 for bounds 0 and 100; a number not found leaves its range an empty
            // string.
            TParamSpec[] schema = Calleno.OpenCNC.Cnc.Param.GetSchema();
            foreach (TParamSpec paramSpec in schema)
            {
                if (paramSpec.No == 401) Range401 = paramSpec.LBound + "~" + paramSpec.UBound;
                if (paramSpec.No == 404) Range404 = paramSpec.LBound + "~" + paramSpec.UBound;
                if (paramSpec.No == 407) Range407 = paramSpec.LBound + "~" + paramSpec.UBound;
                if (paramSpec.No == 408) Range408 = paramSpec.LBound + "~" + paramSpec.UBound;

                // The scan stops at the first entry numbered 408 or above, after that entry has
                // been checked, so the four numbers are found only if they come before that point
                // in schema order.
                if (paramSpec.No >= 408) break;
            }
            //Init Browser
            OCB_HSHP_QuickParameter.LoadPage(Paths.Res.RePath("\\Common\\AppData\\HSHPQuickParam.xml"), true);
            // Both levels share one row layout: speed rows 1, 2 and 3 take the ranges of 401, 404
            // and 408, and smooth row 1 takes 407; the editor-close switch writes the same rows to
            // CuttingTA, PostTA, ArcRefFeedrate and CuttingTOL.
            OCB_HSHP_QuickParameter.ComponentProperty["SpeedParamGrid.Inp_ParamLv1[1].InputRange"] = Range401;
            OCB_HSHP_QuickParameter.ComponentProperty["SpeedParamGrid.Inp_ParamLv1[2].InputRange"] = Range404;
            OCB_HSHP_QuickParameter.ComponentProperty["SpeedParamGrid.Inp_ParamLv1[3].InputRange"] = Range408;
            OCB_HSHP_QuickParameter.ComponentProperty["SmoothParamGrid.Inp_ParamLv1[1].InputRange"] = Range407;

            OCB_HSHP_QuickParameter.ComponentProperty["SpeedParamGrid.Inp_ParamLv9[1].InputRange"] = Range401;
            OCB_HSHP_QuickParameter.ComponentProperty["SpeedParamGrid.Inp_ParamLv9[2].InputRange"] = Range404;
            OCB_HSHP_QuickParameter.ComponentProperty["SpeedParamGrid.Inp_ParamLv9[3].InputRange"] = Range408;
            OCB_HSHP_QuickParameter.ComponentProperty["SmoothParamGrid.Inp_ParamLv9[1].InputRange"] = Range407;
        }

        /// <summary>
        /// True only while On_Show writes values into the browser, so error events raised by those
        /// writes are marked handled without a message box.
        /// </summary>
        bool m_isOnShow;
        public override void On_Show(object sender, ActionEventArgs e)
        {
            m_isOnShow = true;
            TPrecisionRecord PrecisionRecordData = Cnc.PrecisionRecord[0];

            //Init Lable
            OCB_HSHP_QuickParameter.ComponentProperty["SpeedParamGrid.Lab_ParamNo[1].Caption"] = "401";
            OCB_HSHP_QuickParameter.ComponentProperty["SpeedParamGrid.Lab_ParamTitle[1].Caption"] = ResMap.Lookup("Param401");
            OCB_HSHP_QuickParameter.ComponentProperty["SpeedParamGrid.Lab_ParamNo[2].Caption"] = "404";
            OCB_HSHP_QuickParameter.ComponentProperty["SpeedParamGrid.Lab_ParamTitle[2].Caption"] = ResMap.Lookup("Param404");
            OCB_HSHP_QuickParameter.ComponentProperty["SpeedParamGrid.Lab_ParamNo[3].Caption"] = "408";
            OCB_HSHP_QuickParameter.ComponentProperty["SpeedParamGrid.Lab_ParamTitle[3].Caption"] = ResMap.Lookup("Param408");
            OCB_HSHP_QuickParameter.ComponentProperty["SmoothParamGrid.Lab_ParamNo[1].Caption"] = "TOL";
            OCB_HSHP_QuickParameter.ComponentProperty["SmoothParamGrid.Lab_ParamTitle[1].Caption"] = ResMap.Lookup("Browser::HSHPParamData::Caption::TOLDescription");


            // The Lv1 rows come from the QuickLV1 record: CuttingTA, PostTA and ArcRefFeedrate
            // fill speed rows 1 to 3 and CuttingTOL fills smooth row 1, the same members
            // OCB_HSHP_QuickParameter_OnEditorClose writes back.
            PrecisionRecordData = Cnc.PrecisionRecord.QuickLV1;
            OCB_HSHP_QuickParameter.ComponentProperty["SpeedParamGrid.Inp_ParamLv1[1].Value"] = PrecisionRecordData.CuttingTA.ToString();
            OCB_HSHP_QuickParameter.ComponentProperty["SpeedParamGrid.Inp_ParamLv1[2].Value"] = PrecisionRecordData.PostTA.ToString();
            OCB_HSHP_QuickParameter.ComponentProperty["SpeedParamGrid.Inp_ParamLv1[3].Value"] = PrecisionRecordData.ArcRefFeedrate.ToString();
            OCB_HSHP_QuickParameter.ComponentProperty["SmoothParamGrid.Inp_ParamLv1[1].Value"] = PrecisionRecordData.CuttingTOL.ToString();

            // QuickLV9 fills the Lv9 rows with the same member-to-row mapping.
            PrecisionRecordData = Cnc.PrecisionRecord.QuickLV9;
            OCB_HSHP_QuickParameter.ComponentProperty["SpeedParamGrid.Inp_ParamLv9[1].Value"] = PrecisionRecordData.CuttingTA.ToString();
            OCB_HSHP_QuickParameter.ComponentProperty["SpeedParamGrid.Inp_ParamLv9[2].Value"] = PrecisionRecordData.PostTA.ToString();
            OCB_HSHP_QuickParameter.ComponentProperty["SpeedParamGrid.Inp_ParamLv9[3].Value"] = PrecisionRecordData.ArcRefFeedrate.ToString();
            OCB_HSHP_QuickParameter.ComponentProperty["SmoothParamGrid.Inp_ParamLv9[1].Value"] = PrecisionRecordData.CuttingTOL.ToString();

            OCB_HSHP_QuickParameter.Focus();
            OCB_HSHP_QuickParameter.RefreshEnabled = true;           // Enable Browser refresh
            // Clearing the flag after the writes lets later error events show their message again.
            m_isOnShow = false;
        }
        public override void On_Hide(object sender, ActionEventArgs e)
        {
            // Refresh stays off while the screen is hidden; On_Show turns it back on.
            OCB_HSHP_QuickParameter.RefreshEnabled = false;       // Disable Browser refresh
        }

        public override void SetChildFocus()
        {
            OCB_HSHP_QuickParameter.Focus();
        }
        #endregion éä»¶äºä»¶

        /// <summary>
        /// CreateScreen sets the size before PreLoad runs, and the two named actions are registered
        /// last.
        /// </summary>
        public Scr_HSHPQuickParameter()
        {
            CreateScreen();     //XP size 724x410 ; WinCE size 640x330
            PreLoad();
            InitFenuActionDic();
        }
        public override void InitComponent()
        {
            // isLoaded keeps a second call from building another browser and attaching its event
            // handlers twice.
            if (!isLoaded)
            {
                #region Browser
                OCB_HSHP_QuickParameter = new OCBrowser();
                AddBrowserControlIntoScreen(OCB_HSHP_QuickParameter);
                OCB_HSHP_QuickParameter.HStretch = ReLayout.HStretch;
                OCB_HSHP_QuickParameter.VStretch = ReLayout.VStretch;
                OCB_HSHP_QuickParameter.Location = ReLayout.Point(0, 0);
                OCB_HSHP_QuickParameter.Size = new Size(Width, Height);
                OCB_HSHP_QuickParameter.BorderStyle = BorderStyle.None;
                // These handlers drive editing: focus changes set FocusField, edit requests save
                // OldString, and editor close checks and stores the value.
                OCB_HSHP_QuickParameter.OnFocusChanged += new OCBrowser.BrowserEventHandler(OCB_HSHP_QuickParameter_OnFocusChanged);
                OCB_HSHP_QuickParameter.OnHintChanged += new OCBrowser.HintChangedEventHandler(OCB_HSHP_QuickParameter_OnHintChanged);
                OCB_HSHP_QuickParameter.OnEditorClose += new OCBrowser.EditorCloseEventHandler(OCB_HSHP_QuickParameter_OnEditorClose);
                OCB_HSHP_QuickParameter.OnRequestEdit += new OCBrowser.RequestEditEventHandler(OCB_HSHP_QuickParameter_OnRequestEdit);
                OCB_HSHP_QuickParameter.OnErrorMessage += new OCBrowser.ErrorMessageEventHandler(OCB_HSHP_QuickParameter_OnErrorMessage);
                OCB_HSHP_QuickParameter.RefreshEnabled = false;           // Disable Browser refresh
                #endregion Browser

                // Ranges are set here, once, right after the browser exists, because On_Load loads
                // the page into this browser.
                On_Load(this, null);
            }
        }

        private void InitFenuActionDic()
        {
            AddAction("RestoreQuickHSHPDefault", new DoActionHandler(RestoreQuickHSHPDefault));
            AddAction("DoLoadQuickHSHPData", new DoActionHandler(DoLoadQuickHSHPData));
        }

        /// <summary>
        /// Text of the focused field when its editor opened; OnEditorClose puts it back when the
        /// new text is blank or fails the range check.
        /// </summary>
        private string OldString = "";

        private void RestoreQuickHSHPDefault(object sender, EventArgs e)
        {
            try
            {
                // While the machine is busy the defaults are not restored; a message is shown and
                // focus returns to the browser.
                if (Machine.Status.isBusy)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Run::CannotInput"), ResMap.Lookup("OCBrowser::HSHPParamInpTitle"));
                    OCB_HSHP_QuickParameter.Focus();
                    return;
                }

                // After the CNC resets its quick parameters, the page is refilled from QuickLV1
                // and QuickLV9 exactly as On_Show does, so both places must change together if
                // rows or members change. m_isOnShow is not set here, so browser errors during
                // these writes do show a message.
                Cnc.RestoreQuickParamDefault();
                TPrecisionRecord PrecisionRecordData = Cnc.PrecisionRecord[0];

                #region Init Lable
                OCB_HSHP_QuickParameter.ComponentProperty["SpeedParamGrid.Lab_ParamNo[1].Caption"] = "401";
                OCB_HSHP_QuickParameter.ComponentProperty["SpeedParamGrid.Lab_ParamTitle[1].Caption"] = ResMap.Lookup("Param401");
                OCB_HSHP_QuickParameter.ComponentProperty["SpeedParamGrid.Lab_ParamNo[2].Caption"] = "404";
                OCB_HSHP_QuickParameter.ComponentProperty["SpeedParamGrid.Lab_ParamTitle[2].Caption"] = ResMap.Lookup("Param404");
                OCB_HSHP_QuickParameter.ComponentProperty["SpeedParamGrid.Lab_ParamNo[3].Caption"] = "408";
                OCB_HSHP_QuickParameter.ComponentProperty["SpeedParamGrid.Lab_ParamTitle[3].Caption"] = ResMap.Lookup("Param408");
                OCB_HSHP_QuickParameter.ComponentProperty["SmoothParamGrid.Lab_ParamNo[1].Caption"] = "TOL";
                OCB_HSHP_QuickParameter.ComponentProperty["SmoothParamGrid.Lab_ParamTitle[1].Caption"] = ResMap.Lookup("Browser::HSHPParamData::Caption::TOLDescription");
                #endregion
                PrecisionRecordData = Cnc.PrecisionRecord.QuickLV1;
                OCB_HSHP_QuickParameter.ComponentProperty["SpeedParamGrid.Inp_ParamLv1[1].Value"] = PrecisionRecordData.CuttingTA.ToString();
                OCB_HSHP_QuickParameter.ComponentProperty["SpeedParamGrid.Inp_ParamLv1[2].Value"] = PrecisionRecordData.PostTA.ToString();
                OCB_HSHP_QuickParameter.ComponentProperty["SpeedParamGrid.Inp_ParamLv1[3].Value"] = PrecisionRecordData.ArcRefFeedrate.ToString();
                OCB_HSHP_QuickParameter.ComponentProperty["SmoothParamGrid.Inp_ParamLv1[1].Value"] = PrecisionRecordData.CuttingTOL.ToString();

                PrecisionRecordData = Cnc.PrecisionRecord.QuickLV9;
                OCB_HSHP_QuickParameter.ComponentProperty["SpeedParamGrid.Inp_ParamLv9[1].Value"] = PrecisionRecordData.CuttingTA.ToString();
                OCB_HSHP_QuickParameter.ComponentProperty["SpeedParamGrid.Inp_ParamLv9[2].Value"] = PrecisionRecordData.PostTA.ToString();
                OCB_HSHP_QuickParameter.ComponentProperty["SpeedParamGrid.Inp_ParamLv9[3].Value"] = PrecisionRecordData.ArcRefFeedrate.ToString();
                OCB_HSHP_QuickParameter.ComponentProperty["SmoothParamGrid.Inp_ParamLv9[1].Value"] = PrecisionRecordData.CuttingTOL.ToString();
            }
            catch
            {
                // Any exception in the restore or refill ends here with a fixed message; rows
                // already written keep their new text.
                ShowMessageBox.Show("Error: ScrParam => RestoreQuickHSHPDefault");
            }
        }

        private void DoLoadQuickHSHPData(object sender, EventArgs e)
        {
            // Raises a screen switch with this screen as source and false as its argument.
            RaiseSwitchScreen(this, false);
        }

        void OCB_HSHP_QuickParameter_OnErrorMessage(object sender, OCBrowser.ErrorMessageEventArgs e)
        {
            // The browser is told the error is handled in every case; the message box appears only
            // outside On_Show.
            e.bHandled = true;

            if (!m_isOnShow)
            {
                ShowMessageBox.Show(e.ErrorMessageID, ResMap.Lookup("OCBrowser::WarningMsgBoxTitle"));
            }
            OCB_HSHP_QuickParameter.Focus();
        }

        private void CreateScreen()
        {
            ClientSize = ReLayout.Size(724, 410);    //XP size 724x410 ; WinCE size 640x330
            ScreenName = "Scr_HSHPQuickParameter";
        }
        protected override void OnResize(EventArgs e)
        {
            // The local ClientSize hides the property and holds the rectangle from GetClientRect.
            // CreateScreen changes ClientSize in the constructor before InitComponent creates the
            // browser, so this can run while the browser is still null.
            Rectangle ClientSize = GetClientRect();
            if (OCB_HSHP_QuickParameter != null)
            {
                OCB_HSHP_QuickParameter.Location = new Point(ClientSize.X, ClientSize.Y);
                OCB_HSHP_QuickParameter.Size = new Size(ClientSize.Width, ClientSize.Height);
            }
            base.OnResize(e);
        }

        void OCB_HSHP_QuickParameter_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            // Forwards the browser's current HintLine through the screen's hint event.
            RaisePutHint(this, new HintEventArgs(OCB_HSHP_QuickParameter.HintLine));
        }

        void OCB_HSHP_QuickParameter_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            // Each focus move updates FocusField, so FocusComponentValue targets the field focused
            // last.
            FocusField = e.ComponentName;
        }

        void OCB_HSHP_QuickParameter_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            // Without the EditHSHPParam right, the request is marked handled and OldString is left
            // as it was; RaiseReadInputLine gets this screen as both sender and argument.
            if (AuthoManager.CheckActionValid("EditHSHPParam") == false)
            {
                RaiseReadInputLine(this, this);
                e.bHandled = true;
                return;
            }
            OldString = this.FocusComponentValue;
        }

        void OCB_HSHP_QuickParameter_OnEditorClose(object sender, OCBrowser.EditorCloseEventArgs e)
        {
            try
            {
                // Blank input after trimming means no change: the old text goes back and nothing
                // is written to the CNC. This return leaves the method before the Focus call at
                // its end.
                string strNewEdit = FocusComponentValue.Trim();
                if (strNewEdit.Length == 0)
                {
                    FocusComponentValue = OldString;
                    return;
                }

                TPrecisionRecord PrecisionRecordData;

                // The range check runs once against the same row of the other level, and each case
                // below uses its result before touching the record.
                bool isValidRange = CheckInputValueVaild(strNewEdit);

                // Each case maps one browser field to one member of QuickLV1 or QuickLV9; a field
                // not listed falls through the switch with no write.
                switch (FocusField)
                {
                    case "SpeedParamGrid.Inp_ParamLv1[1]":
                        {
                            if (!isValidRange)
                            {
                                FocusComponentValue = OldString;
                                // The 401 rows use the lt message and all other rows the gt
                                // message, matching CheckInputValueVaild, where speed row 1 has
                                // the reversed order; the Lv9 cases reuse these Lv1 message keys.
                                ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::401Lv1.lt.lv9"), ResMap.Lookup("OCBrowser::HSHPParamInpTitle"));
                                return;
                            }
                            // The record is read, one member changed and the whole record assigned
                            // back through the QuickLV1 property, so the new value reaches
                            // Cnc.PrecisionRecord.
                            PrecisionRecordData = Cnc.PrecisionRecord.QuickLV1;
                            PrecisionRecordData.CuttingTA = Utility.IntParse(strNewEdit);
                            Cnc.PrecisionRecord.QuickLV1 = PrecisionRecordData;
                            break;
                        }
                    case "SpeedParamGrid.Inp_ParamLv1[2]":
                        {
                            if (!isValidRange)
                            {
                                FocusComponentValue = OldString;
                                ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::404Lv1.gt.lv9"), ResMap.Lookup("OCBrowser::HSHPParamInpTitle"));
                                return;
                            }
                            PrecisionRecordData = Cnc.PrecisionRecord.QuickLV1;
                            PrecisionRecordData.PostTA = Utility.IntParse(strNewEdit);
                            Cnc.PrecisionRecord.QuickLV1 = PrecisionRecordData;
                            break;
                        }
                    case "SpeedParamGrid.Inp_ParamLv1[3]":
                        {
                            if (!isValidRange)
                            {
                                FocusComponentValue = OldString;
                                ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::408Lv1.gt.lv9"), ResMap.Lookup("OCBrowser::HSHPParamInpTitle"));
                                return;
                            }
                            PrecisionRecordData = Cnc.PrecisionRecord.QuickLV1;
                            PrecisionRecordData.ArcRefFeedrate = Utility.IntParse(strNewEdit);
                            Cnc.PrecisionRecord.QuickLV1 = PrecisionRecordData;
                            break;
                        }
                    case "SmoothParamGrid.Inp_ParamLv1[1]":
                        {
                            if (!isValidRange)
                            {
                                FocusComponentValue = OldString;
                                ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::407Lv1.gt.lv9"), ResMap.Lookup("OCBrowser::HSHPParamInpTitle"));
                                return;
                            }
                            PrecisionRecordData = Cnc.PrecisionRecord.QuickLV1;
                            PrecisionRecordData.CuttingTOL = Utility.IntParse(strNewEdit);
                            Cnc.PrecisionRecord.QuickLV1 = PrecisionRecordData;
                            break;
                        }
                    case "SpeedParamGrid.Inp_ParamLv9[1]":
                        {
                            if (!isValidRange)
                            {
                                FocusComponentValue = OldString;
                                ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::401Lv1.lt.lv9"), ResMap.Lookup("OCBrowser::HSHPParamInpTitle"));
                                return;
                            }
                            // Same read, change and assign-back pattern, against QuickLV9.
                            PrecisionRecordData = Cnc.PrecisionRecord.QuickLV9;
                            PrecisionRecordData.CuttingTA = Utility.IntParse(strNewEdit);
                            Cnc.PrecisionRecord.QuickLV9 = PrecisionRecordData;
                            break;
                        }
                    case "SpeedParamGrid.Inp_ParamLv9[2]":
                        {
                            if (!isValidRange)
                            {
                                FocusComponentValue = OldString;
                                ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::404Lv1.gt.lv9"), ResMap.Lookup("OCBrowser::HSHPParamInpTitle"));
                                return;
                            }
                            PrecisionRecordData = Cnc.PrecisionRecord.QuickLV9;
                            PrecisionRecordData.PostTA = Utility.IntParse(strNewEdit);
                            Cnc.PrecisionRecord.QuickLV9 = PrecisionRecordData;
                            break;
                        }
                    case "SpeedParamGrid.Inp_ParamLv9[3]":
                        {
                            if (!isValidRange)
                            {
                                FocusComponentValue = OldString;
                                ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::408Lv1.gt.lv9"), ResMap.Lookup("OCBrowser::HSHPParamInpTitle"));
                                return;
                            }
                            PrecisionRecordData = Cnc.PrecisionRecord.QuickLV9;
                            PrecisionRecordData.ArcRefFeedrate = Utility.IntParse(strNewEdit);
                            Cnc.PrecisionRecord.QuickLV9 = PrecisionRecordData;
                            break;
                        }
                    case "SmoothParamGrid.Inp_ParamLv9[1]":
                        {
                            if (!isValidRange)
                            {
                                FocusComponentValue = OldString;
                                ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::407Lv1.gt.lv9"), ResMap.Lookup("OCBrowser::HSHPParamInpTitle"));
                                return;
                            }
                            PrecisionRecordData = Cnc.PrecisionRecord.QuickLV9;
                            PrecisionRecordData.CuttingTOL = Utility.IntParse(strNewEdit);
                            Cnc.PrecisionRecord.QuickLV9 = PrecisionRecordData;
                            break;
                        }
                }
            }
            catch
            {
            }
            // Exceptions above are swallowed; focus returns to the browser on every path except
            // the early returns inside the try.
            OCB_HSHP_QuickParameter.Focus();
        }

        /// <summary>
        /// Compares the new text with the value in the same row of the other level. For speed rows
        /// 2 and 3 and the smooth row, Lv1 must not exceed Lv9; for speed row 1 the order is
        /// reversed and Lv1 must not be below Lv9. Equal values pass.
        /// </summary>
        private bool CheckInputValueVaild(string InputValue)
        {
            string CheckString = "";
            bool isLV1 = true;

            // A field name containing neither Lv1 nor Lv9 fails the check.
            if (FocusField.IndexOf("Lv1") >= 0)
            {
                CheckString = FocusField.Replace("Lv1", "Lv9");
                isLV1 = true;
            }
            else if (FocusField.IndexOf("Lv9") >= 0)
            {
                CheckString = FocusField.Replace("Lv9", "Lv1");
                isLV1 = false;
            }
            else return false;
            // Speed row 1 flips isLV1, reversing the required order for that row only.
            if (FocusField == "SpeedParamGrid.Inp_ParamLv1[1]" || FocusField == "SpeedParamGrid.Inp_ParamLv9[1]")
            {
                isLV1 = !isLV1;
            }

            string checkValue = OCB_HSHP_QuickParameter.ComponentProperty[CheckString + ".Value"];
            // An empty counterpart leaves nothing to compare, so any input passes.
            if (checkValue == "")
            {
                return true;
            }
            int checkInt = Utility.FastIntParse(checkValue);
            int doubleCheckInt = checkInt;
            // If Utility.IntParse throws, doubleCheckInt keeps the counterpart's value and passes
            // the equality test below; the text then goes through Utility.IntParse again in
            // OnEditorClose.
            try
            {
                doubleCheckInt = Utility.IntParse(InputValue);
            }
            catch
            {
            }
            if (doubleCheckInt == checkInt)
                return true;

            // True when (new <= other) equals isLV1. Example: Lv1[2] set to 50 with Lv9[2] at 40
            // gives false against isLV1 true, so it fails; Lv1[1] set to 30 with Lv9[1] at 40
            // gives true against the flipped isLV1 false, so it fails too.
            return !((doubleCheckInt <= checkInt) ^ isLV1);
        }
    }
}

/*
 * Edits the precision parameter sets held in Cnc.PrecisionRecord through an OCBrowser grid loaded
 * from HSHPParam.xml. Grid rows 1 to 6 stand for parameters 401, 402, 404, 406, 408 and 3808; the
 * Lab_Param0 labels show record 0 and the input columns Inp_Param1 to Inp_Param5 edit records 1 to
 * 5. InitComponent creates the browser once and runs On_Load, which sets input ranges from the
 * parameter schema, and On_Show then fills captions and values. Edits flow back through
 * OnFocusChanged, which remembers the cell, and OnEditorClose, which writes the value into the
 * record. Row 6 is shown or hidden by the result of the eHSHPOpenLoopCtrl option check.
 */
using System;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;
using System.Windows.Forms;
using System.Drawing;

namespace Calleno.MMICommon
{
    /// <summary>
    /// 2008/12/18 udate
    /// 1.控制畫面使用內垮批次轉換
    /// 2.對下層Panel的轉換
    /// </summary>
    public class Scr_HSHPParameter : ScreenBase
    {
        /// <summary>
        /// Created in InitComponent, so it is null until then; OnResize checks for that.
        /// </summary>
        OCBrowser OCB_HSHP_Parameter;
        /// <summary>
        /// Takes the panel's location and size, laying this screen exactly over a panel that shares
        /// its parent.
        /// </summary>
        public void SiblingPanelLearning(Panel LearnPanel)
        {
            this.Location = LearnPanel.Location;
            this.Size = LearnPanel.Size;
        }
        /// <summary>
        /// As a child of the panel its location is relative to the panel, so it is put at the
        /// origin with the panel's size to fill it.
        /// </summary>
        public void ParentPanelLearning(Panel LearnPanel)
        {
            this.Location = ReLayout.Point(0, 0);
            this.Size = LearnPanel.Size;
        }

        //event handler--------------------------------------------------------
        public override void ScreenKeyDown(object sender, KeyEventArgs e)
        {
            // While a sub-panel is active it receives every key, and F9 help is not raised here.
            if (ActivePanel != null)
            {
                ActivePanel.ScreenKeyDown(sender, e);
                return;
            }
            if (e.KeyData == Keys.F9)
            { RaiseShowHelp(this, new CncHelpEventArgs("HelpHSHPParam.htm", "")); }
        }

        //Gui 的各種行為
        string Range401 = "", Range402 = "", Range404 = "",
            Range406 = "", Range408 = "", Range3808 = "";
        /// <summary>
        /// Each input range is built as "LBound~UBound" from the schema entry with the matching
        /// parameter number, so bounds 0 and 1000 give "0~1000", and it is applied to the same row
        /// in all five input columns. The scan stops at the first entry numbered 3808 or higher, so
        /// entries listed after it are never examined and a range whose entry was not reached keeps
        /// its initial value.
        /// </summary>
        public override void On_Load(object sender, EventArgs e)
        {
            // Params setting
            TParamSpec[] paramSpecs = Cnc.Param.GetSchema();
            for (int i = 0; i < paramSpecs.Length; i++)
            {
                if (paramSpecs[i].No == 401)
                {
                    Range401 = paramSpecs[i].LBound + "~" + paramSpecs[i].UBound;
                }
                if (paramSpecs[i].No == 402)
                {
                    Range402 = paramSpecs[i].LBound + "~" + paramSpecs[i].UBound;
                }
                if (paramSpecs[i].No == 404)
                {
                    Range404 = paramSpecs[i].LBound + "~" + paramSpecs[i].UBound;
                }
                if (paramSpecs[i].No == 406)
                {
                    Range406 = paramSpecs[i].LBound + "~" + paramSpecs[i].UBound;
                }
                if (paramSpecs[i].No == 408)
                {
                    Range408 = paramSpecs[i].LBound + "~" + paramSpecs[i].UBound;
                }
                if (paramSpecs[i].No == 3808)
                {
                    Range3808 = paramSpecs[i].LBound + "~" + paramSpecs[i].UBound;
                }
                if (paramSpecs[i].No >= 3808)
                { break; }
            }
            //init ocbrowser
            OCB_HSHP_Parameter.LoadPage(Paths.Res.RePath("\\Common\\AppData\\HSHPParam.xml"), true);
            // When the option check returns 0, the row 6 number, title and record 0 labels are
            // hidden.
            if (Cnc.OptionProtect.isFunctionEnabled((int)TFucOptionID.eHSHPOpenLoopCtrl) == 0)
            {
                OCB_HSHP_Parameter.ComponentProperty["ParamGrid.Lab_Param0[6].Visible"] = "False";
                OCB_HSHP_Parameter.ComponentProperty["ParamGrid.Lab_ParamNo[6].Visible"] = "False";
                OCB_HSHP_Parameter.ComponentProperty["ParamGrid.Lab_ParamTitle[6].Visible"] = "False";
            }
            for (int i = 1; i <= 5; i++)
            {
                string index = i.ToString();
                OCB_HSHP_Parameter.ComponentProperty["ParamGrid.Inp_Param" + index + "[1].InputRange"] = Range401;
                OCB_HSHP_Parameter.ComponentProperty["ParamGrid.Inp_Param" + index + "[2].InputRange"] = Range402;
                OCB_HSHP_Parameter.ComponentProperty["ParamGrid.Inp_Param" + index + "[3].InputRange"] = Range404;
                OCB_HSHP_Parameter.ComponentProperty["ParamGrid.Inp_Param" + index + "[4].InputRange"] = Range406;
                OCB_HSHP_Parameter.ComponentProperty["ParamGrid.Inp_Param" + index + "[5].InputRange"] = Range408;
                OCB_HSHP_Parameter.ComponentProperty["ParamGrid.Inp_Param" + index + "[6].InputRange"] = Range3808;
                // Row 6 inputs are hidden and disabled when the option check returns 0 or less.
                if (Cnc.OptionProtect.isFunctionEnabled((int)TFucOptionID.eHSHPOpenLoopCtrl) <= 0)
                {
                    OCB_HSHP_Parameter.ComponentProperty["ParamGrid.Inp_Param" + index + "[6].Visible"] = "False";
                    OCB_HSHP_Parameter.ComponentProperty["ParamGrid.Inp_Param" + index + "[6].Enabled"] = "False";
                }
            }
        }

        /// <summary>
        /// Set while On_Show fills the grid so that OnErrorMessage does not pop up message boxes
        /// for values assigned from code.
        /// </summary>
        bool m_isOnShow = false;

        public override void On_Show(object sender, ActionEventArgs e)
        {
            m_isOnShow = true;
            //2007/7/31 復原
            TPrecisionRecord oParam = Cnc.PrecisionRecord[0];
            OCB_HSHP_Parameter.ComponentProperty["ParamGrid.Lab_ParamNo[1].Caption"] = "401";
            OCB_HSHP_Parameter.ComponentProperty["ParamGrid.Lab_ParamTitle[1].Caption"]
                = ResMap.Lookup("Param401");
            OCB_HSHP_Parameter.ComponentProperty["ParamGrid.Lab_Param0[1].Caption"] = oParam.CuttingTA.ToString();
            OCB_HSHP_Parameter.ComponentProperty["ParamGrid.Lab_ParamNo[2].Caption"] = "402";
            OCB_HSHP_Parameter.ComponentProperty["ParamGrid.Lab_ParamTitle[2].Caption"]
                = ResMap.Lookup("Param402");
            OCB_HSHP_Parameter.ComponentProperty["ParamGrid.Lab_Param0[2].Caption"] = oParam.BellShapeTA.ToString();
            OCB_HSHP_Parameter.ComponentProperty["ParamGrid.Lab_ParamNo[3].Caption"] = "404";
            OCB_HSHP_Parameter.ComponentProperty["ParamGrid.Lab_ParamTitle[3].Caption"]
                = ResMap.Lookup("Param404");
            OCB_HSHP_Parameter.ComponentProperty["ParamGrid.Lab_Param0[3].Caption"] = oParam.PostTA.ToString();
            OCB_HSHP_Parameter.ComponentProperty["ParamGrid.Lab_ParamNo[4].Caption"] = "406";
            OCB_HSHP_Parameter.ComponentProperty["ParamGrid.Lab_ParamTitle[4].Caption"] = ResMap.Lookup("Param406");
            OCB_HSHP_Parameter.ComponentProperty["ParamGrid.Lab_Param0[4].Caption"] = oParam.CornerFeedrate.ToString();
            OCB_HSHP_Parameter.ComponentProperty["ParamGrid.Lab_ParamNo[5].Caption"] = "408";
            OCB_HSHP_Parameter.ComponentProperty["ParamGrid.Lab_ParamTitle[5].Caption"]
                = ResMap.Lookup("Param408");
            OCB_HSHP_Parameter.ComponentProperty["ParamGrid.Lab_Param0[5].Caption"] = oParam.ArcRefFeedrate.ToString();
            // Row 6 captions are filled only when the option check returns a positive value.
            if (Cnc.OptionProtect.isFunctionEnabled((int)TFucOptionID.eHSHPOpenLoopCtrl) > 0)
            {
                OCB_HSHP_Parameter.ComponentProperty["ParamGrid.Lab_ParamNo[6].Caption"] = "3808";
                OCB_HSHP_Parameter.ComponentProperty["ParamGrid.Lab_ParamTitle[6].Caption"]
                    = ResMap.Lookup("Param3808");
                OCB_HSHP_Parameter.ComponentProperty["ParamGrid.Lab_Param0[6].Caption"] = oParam.RadialCmpsEnable.ToString();
            }

            // Records 1 to 5 go into input columns 1 to 5; the row 6 value is written whenever the
            // option check is non-zero.
            for (int i = 1; i <= 5; i++)
            {
                string index = i.ToString();
                oParam = Cnc.PrecisionRecord[i];
                OCB_HSHP_Parameter.ComponentValue["ParamGrid.Inp_Param" + index + "[1]"]
                    = oParam.CuttingTA.ToString();
                OCB_HSHP_Parameter.ComponentValue["ParamGrid.Inp_Param" + index + "[2]"]
                    = oParam.BellShapeTA.ToString();
                OCB_HSHP_Parameter.ComponentValue["ParamGrid.Inp_Param" + index + "[3]"]
                    = oParam.PostTA.ToString();
                OCB_HSHP_Parameter.ComponentValue["ParamGrid.Inp_Param" + index + "[4]"]
                    = oParam.CornerFeedrate.ToString();
                OCB_HSHP_Parameter.ComponentValue["ParamGrid.Inp_Param" + index + "[5]"]
                    = oParam.ArcRefFeedrate.ToString();
                if (Cnc.OptionProtect.isFunctionEnabled((int)TFucOptionID.eHSHPOpenLoopCtrl) != 0)
                {
                    OCB_HSHP_Parameter.ComponentValue["ParamGrid.Inp_Param" + index + "[6]"]
                        = oParam.RadialCmpsEnable.ToString();
                }
            }
            // focus
            OCB_HSHP_Parameter.Focus();

            // Refresh is switched on only after all values are in place, and On_Hide switches it
            // off again.
            OCB_HSHP_Parameter.RefreshEnabled = true;
            m_isOnShow = false;
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            OCB_HSHP_Parameter.RefreshEnabled = false;
        }

        /// <summary>
        /// Focus goes to the active sub-panel if there is one, otherwise to the grid.
        /// </summary>
        public override void SetChildFocus()
        {
            if (ActivePanel != null) { ActivePanel.SetChildFocus(); return; }
            OCB_HSHP_Parameter.Focus();
        }
        //------------------------------------------------------------------

        public Scr_HSHPParameter()
            : base()
        {
            // CreateScreen sets the client size and screen name before PreLoad runs, and
            // InitFenuActionDic then registers the action handlers.
            CreateScreen();
            PreLoad();
            InitFenuActionDic();
        }

        //各類Function對應動作
        void InitFenuActionDic()
        {
            // Binds each action name to its handler, so an action raised under one of these names
            // runs the matching method below.
            AddAction("RestoreHSHPDefault", RestoreHSHPDefault);
            AddAction("DoLoadHSHPData", DoLoadHSHPData);
        }

        // restore parameter function
        void RestoreHSHPDefault(object sender, EventArgs e)
        {
            // Restores the controller defaults, then reloads input columns 1 to 5 from the
            // records; the record 0 labels are not refreshed here. Any exception shows one error
            // message box.
            try
            {
                Cnc.RestorePrecisionParamDefault();
                // restore after default is load
                {
                    TPrecisionRecord oParam;
                    for (int i = 1; i <= 5; i++)
                    {
                        string index = i.ToString();
                        oParam = Cnc.PrecisionRecord[i];
                        OCB_HSHP_Parameter.ComponentValue["ParamGrid.Inp_Param" + index + "[1]"]
                            = oParam.CuttingTA.ToString();
                        OCB_HSHP_Parameter.ComponentValue["ParamGrid.Inp_Param" + index + "[2]"]
                            = oParam.BellShapeTA.ToString();
                        OCB_HSHP_Parameter.ComponentValue["ParamGrid.Inp_Param" + index + "[3]"]
                            = oParam.PostTA.ToString();
                        OCB_HSHP_Parameter.ComponentValue["ParamGrid.Inp_Param" + index + "[4]"]
                            = oParam.CornerFeedrate.ToString();
                        OCB_HSHP_Parameter.ComponentValue["ParamGrid.Inp_Param" + index + "[5]"]
                            = oParam.ArcRefFeedrate.ToString();
                        if (Cnc.OptionProtect.isFunctionEnabled((int)TFucOptionID.eHSHPOpenLoopCtrl) != 0)
                        {
                            OCB_HSHP_Parameter.ComponentValue["ParamGrid.Inp_Param" + index + "[6]"]
                                = oParam.RadialCmpsEnable.ToString();
                        }
                    }
                }
            }
            catch
            {
                ShowMessageBox.Show("Error: ScrParam => RestoreHSHPDefault");
            }
        }
        // -------------------------------------------------------------
        void DoLoadHSHPData(object sender, EventArgs e)
        {
            // The handler itself only raises the switch-screen event with this screen and false.
            RaiseSwitchScreen(this, false);
        }

        public override void InitComponent()
        {            
            // isLoaded keeps a second browser from being created and wired when InitComponent runs
            // again.
            if (!isLoaded)
            {
                OCB_HSHP_Parameter = new OCBrowser();
                AddBrowserControlIntoScreen(OCB_HSHP_Parameter);
                OCB_HSHP_Parameter.HStretch = ReLayout.HStretch;
                OCB_HSHP_Parameter.VStretch = ReLayout.VStretch;
                OCB_HSHP_Parameter.Location = new Point(0, 0);
                OCB_HSHP_Parameter.Size = new Size(Width, Height);
                OCB_HSHP_Parameter.BorderStyle = BorderStyle.None;
                OCB_HSHP_Parameter.OnFocusChanged
                    +=new OCBrowser.BrowserEventHandler(OCB_HSHP_Parameter_OnFocusChanged);
                OCB_HSHP_Parameter.OnHintChanged
                    +=new OCBrowser.HintChangedEventHandler(OCB_HSHP_Parameter_OnHintChanged);
                OCB_HSHP_Parameter.OnRequestEdit
                    += new OCBrowser.RequestEditEventHandler(OCB_HSHP_Parameter_OnRequestEdit);
                OCB_HSHP_Parameter.OnEditorClose
                    += new OCBrowser.EditorCloseEventHandler(OCB_HSHP_Parameter_OnEditorClose);
                OCB_HSHP_Parameter.OnErrorMessage
                    += new OCBrowser.ErrorMessageEventHandler(OCB_HSHP_Parameter_OnErrorMessage);

                // Refresh stays off until On_Show has filled the values; On_Load then runs once
                // with null event arguments, which it does not use.
                OCB_HSHP_Parameter.RefreshEnabled = false;
                On_Load(this, null);
            }
        }

        void CreateScreen()
        {
            ClientSize = ReLayout.Size(724, 410);
            ScreenName = "Scr_HSHPParameter";
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle sysArea = GetClientRect();
            // Resizes can arrive before InitComponent, for example from setting ClientSize in
            // CreateScreen during the constructor, so the browser is only laid out once it exists.
            if (OCB_HSHP_Parameter != null)
            {
                OCB_HSHP_Parameter.Location = new Point(sysArea.X, sysArea.Y);
                OCB_HSHP_Parameter.Size = new Size(sysArea.Width, sysArea.Height);
            }
            base.OnResize(e);
        }

        void OCB_HSHP_Parameter_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            // Forwards the browser's current hint line to the screen's hint event.
            RaisePutHint(this, new HintEventArgs(OCB_HSHP_Parameter.HintLine));
        }

        /// <summary>
        /// Set on each focus change and read in OnEditorClose to find which record and field to
        /// update.
        /// </summary>
        private string FocusField, RowField, ColField;

        void OCB_HSHP_Parameter_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            // Parses column and row out of the focused component name: in
            // "ParamGrid.Inp_Param1[2]", "Inp_Param" starts at 10 and "[" is at 20, so ColField is
            // the single character at 19, "1", and RowField is the text between "[" and "]", "2".
            // FocusField is assigned first, so if parsing throws it already holds the new name
            // while ColField and RowField keep their previous values.
            try
            {
                // ParamGrid.Inp_Param1[2]
                FocusField = e.ComponentName;
                int st, mid, en;
                st = FocusField.IndexOf("Inp_Param");
                mid = FocusField.IndexOf("[");
                en = FocusField.IndexOf("]");
                ColField = FocusField.Substring(st + 9, mid - st - 9);
                RowField = FocusField.Substring(mid + 1, en - mid - 1);
            }
            catch { }
        }

        void OCB_HSHP_Parameter_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            // Without the EditHSHPParam right the request is turned into a read-input-line event
            // and marked handled; with it, the event arguments are left as they are.
            if (AuthoManager.CheckActionValid("EditHSHPParam") == false)
            {
                RaiseReadInputLine(this, this);//呼叫畫面行為
                e.bHandled = true;
                return;
            }
        }

        void OCB_HSHP_Parameter_OnEditorClose(object sender, OCBrowser.EditorCloseEventArgs e)
        {
            // ColField picks the record (1 to 5) and RowField the field (1 to 6). An empty or
            // blank value returns at once, which also skips the refocus at the end. The record is
            // read, one field replaced and assigned back to the same index, and a row outside 1 to
            // 6 assigns it back unchanged. Parse or index failures are swallowed, and focus then
            // returns to the grid.
            try
            {
                string val = OCB_HSHP_Parameter.ComponentValue[FocusField].ToString();
                val = val.Trim();
                if (val.Length == 0)
                { return; }

                int col, row;
                col = Utility.FastIntParse(ColField);
                row = Utility.FastIntParse(RowField);

                TPrecisionRecord oParam = Cnc.PrecisionRecord[col];
                switch (row)
                {
                    case 1:
                        oParam.CuttingTA = Utility.IntParse(val);
                        break;
                    case 2:
                        oParam.BellShapeTA = Utility.IntParse(val);
                        break;
                    case 3:
                        oParam.PostTA = Utility.IntParse(val);
                        break;
                    case 4:
                        oParam.CornerFeedrate = Utility.IntParse(val);
                        break;
                    case 5:
                        oParam.ArcRefFeedrate = Utility.IntParse(val);
                        break;
                    case 6:
                        oParam.RadialCmpsEnable = Utility.IntParse(val);
                        break;
                    default:
                        break;
                }
                Cnc.PrecisionRecord[col] = oParam;
            }
            catch { }
            OCB_HSHP_Parameter.Focus();
        }

        void OCB_HSHP_Parameter_OnErrorMessage
            (object sender, OCBrowser.ErrorMessageEventArgs e)
        {
            // The event is always marked handled; the message box appears only outside On_Show,
            // and focus always returns to the grid.
            e.bHandled = true;
            if (!m_isOnShow)
            {
                ShowMessageBox.Show
                (e.ErrorMessageID, ResMap.Lookup("OCBrowser::WarningMsgBoxTitle"));
            }
            OCB_HSHP_Parameter.Focus();
        }


    }
}

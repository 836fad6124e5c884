/*
 * Hosts the adjustment tools for spindle acceleration and deceleration, positioning and tapping,
 * plus a ball-bar tool, all on one shared OCBrowser. The constructor registers named action
 * handlers. InitComponent runs once: it builds the browser and each display/API pair, creating the
 * spindle pairs only when Machine.isSerialServo is true. A show action puts one pair into
 * m_CurAdjustDisplay and m_CurAdjustAPI, and the execute, abort, exit, generate and browser-event
 * handlers then act on that pair. Execution confirms with the user, collects parameters from the
 * display, and starts the API with the display's FinishAdjustment as its callback. Finished
 * adjustments report abort or failure through m_AdjustDisplay_OnFinishAdjustment.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{   
    public class Scr_AdjustApplication : ScreenBase
    {
        /// <summary>
        /// This one browser is passed to every display's constructor, so all tools draw into the
        /// same page host.
        /// </summary>
        private OCBrowser m_OCBAdjust = null;
        
        /// <summary>
        /// This is the pair chosen by the last show action. Both stay null until then, and most
        /// common handlers return early while they are null.
        /// </summary>
        private AdjustDisplayBase m_CurAdjustDisplay = null;
        private AdjustAPI         m_CurAdjustAPI     = null;

        // AccDec
        private SpindleAccDecAdjustDisplay m_SpindleAccDecAdjustDisplay = null;
        /// <summary>
        /// The three spindle pairs stay null when InitComponent finds no serial servo; their show
        /// handlers test for null and return.
        /// </summary>
        private SpindleAccDecAdjustAPI m_SpindleAccDecAdjustAPI = null;

        // Positioning
        private SpindlePositioningAdjustDisplay m_SpindlePositioningAdjustDisplay = null;
        private SpindlePositioningAdjustAPI m_SpindlePositioningAdjustAPI = null;

        // Tapping
        private SpindleTappingAdjustDisplay m_SpindleTappingAdjustDisplay = null;
        private SpindleTappingAdjustAPI m_SpindleTappingAdjustAPI = null;

        // BallBar
        private BallBarAdjustDisplay m_BallBarAdjustDisplay = null;
        private BallBarAdjustAPI m_BallBarAdjustAPI = null;



        public Scr_AdjustApplication()
            : base()
        {
            // ScreenName is set before LoadScreen(this) runs, and the action table is filled
            // afterwards.
            CreateScreen();
           
            LoadScreen(this);
            
           // Init FenuAction Dictionary
            InitFenuActionDic();   
        }

       
        private void CreateScreen()
        {
            ScreenName = "Scr_SpindleAdjust";
        }        

        
        private void InitFenuActionDic()
        {
            // Each string is the action name that triggers the matching handler once it is
            // registered with AddAction.
            AddAction("DoShowAdjust", new ScreenBase.DoActionHandler(DoShowAdjust));
            AddAction("DoExitAdjust", new ScreenBase.DoActionHandler(DoExitAdjust));
            
            AddAction("DoShowAccDecAdjust",     new ScreenBase.DoActionHandler(DoShowAccDecAdjust));
            AddAction("DoShowPositionAdjust",   new ScreenBase.DoActionHandler(DoShowPositionAdjust));
            AddAction("DoShowTappingAdjust",    new ScreenBase.DoActionHandler(DoShowTappingAdjust));

            AddAction("DoGenerateAdjustCode", new ScreenBase.DoActionHandler(DoGenerateAdjustCode));
            AddAction("DoExecuteAdjustment",  new ScreenBase.DoActionHandler(DoExecuteAdjustment));
            AddAction("DoAbortExecution",     new ScreenBase.DoActionHandler(DoAbortExecution));
            
            AddAction("DoSetSpindlePosition", new ScreenBase.DoActionHandler(DoSetSpindlePosition));

            AddAction("DoShowBallBarAdjust", new ScreenBase.DoActionHandler(DoShowBallBarAdjust));

            AddAction("DoBallbarZoomIn", new ScreenBase.DoActionHandler(DoBallbarZoomIn));
            AddAction("DoBallbarZoomOut", new ScreenBase.DoActionHandler(DoBallbarZoomOut));
        }

        /// <summary>
        ///' Description:
        ///' 1. Create OCB, initialize adjust displays and api.
        ///' 2. Generate true screen based on the content of xml setting file
        ///' Note:
        ///' 1. This function must be calling while OC initialized completely
        ///' </summary>
        public override void InitComponent()
        {
            // The isLoaded guard makes the body run only while the screen is not yet loaded, and
            // the body ends with On_Load.
            if (!this.isLoaded)
            {
                // Initialize OCB
                m_OCBAdjust = new OCBrowser();
                AddBrowserControlIntoScreen(m_OCBAdjust);
                m_OCBAdjust.HStretch = ReLayout.HStretch;
                m_OCBAdjust.VStretch = ReLayout.VStretch;
                // The browser starts at the full screen size; OnResize later fits it to the client
                // rectangle.
                m_OCBAdjust.Size = ReLayout.Size(this.Width, this.Height);
                this.m_OCBAdjust.Text = "m_OCBAdjust";
                this.m_OCBAdjust.BringToFront();
               
                // Both browser events are forwarded only to the current display, and are ignored
                // while none is selected.
                this.m_OCBAdjust.OnHintChanged += new OCBrowser.HintChangedEventHandler(this.m_OCBAdjust_OnHintChanged);
                this.m_OCBAdjust.OnValueChanged += new OCBrowser.BrowserEventHandler(this.m_OCBAdjust_OnValueChanged);
                // Spindle Function
                if (Machine.isSerialServo)
                {
                    //PositionAdjustment
                    m_SpindlePositioningAdjustDisplay = new SpindlePositioningAdjustDisplay(this.m_OCBAdjust);
                    // Every display uses the same finish handler, which only shows a message for
                    // the abort and fail states.
                    m_SpindlePositioningAdjustDisplay.OnFinishAdjustment += new SpindlePositioningAdjustDisplay.FinishAdjustEventHandler(this.m_AdjustDisplay_OnFinishAdjustment);
                    // AccDecAdjustment
                    m_SpindleAccDecAdjustDisplay = new SpindleAccDecAdjustDisplay(this.m_OCBAdjust);
                    m_SpindleAccDecAdjustDisplay.OnFinishAdjustment += new SpindleAccDecAdjustDisplay.FinishAdjustEventHandler(this.m_AdjustDisplay_OnFinishAdjustment);
                    //TappingAdjustment
                    m_SpindleTappingAdjustDisplay = new SpindleTappingAdjustDisplay(this.m_OCBAdjust);
                    m_SpindleTappingAdjustDisplay.OnFinishAdjustment += new SpindleTappingAdjustDisplay.FinishAdjustEventHandler(this.m_AdjustDisplay_OnFinishAdjustment);

                    m_SpindleAccDecAdjustAPI = new SpindleAccDecAdjustAPI();
                    m_SpindlePositioningAdjustAPI = new SpindlePositioningAdjustAPI();
                    m_SpindleTappingAdjustAPI = new SpindleTappingAdjustAPI();
                }
                
                // BallBar Adjustment
                m_BallBarAdjustDisplay = new BallBarAdjustDisplay(this.m_OCBAdjust);
                m_BallBarAdjustDisplay.OnFinishAdjustment += new BallBarAdjustDisplay.FinishAdjustEventHandler(this.m_AdjustDisplay_OnFinishAdjustment);

                m_BallBarAdjustAPI = new BallBarAdjustAPI();
                
                
                // The current pair is cleared so that the common actions do nothing until a show
                // action selects a tool.
                m_CurAdjustDisplay = null;
                m_CurAdjustAPI = null;
               
                On_Load(this, null); // After base.Onload() finish , oc.ViewDesign is loaded. Therefore, On_Load() would not get NULL Component. 
                
            }
        }

        #region Adjust Application
        private void DoShowAdjust(object sender, EventArgs e)
        {
            // The screen is switched before the adjustment menu page is loaded into the browser.
            RaiseSwitchScreen(this, false);
            m_OCBAdjust.LoadPage(Paths.Res.RePath(@"\Common\AppData\AdjustMenu.xml"), true);

            // Disables the spindle buttons when there is no serial servo or no spindle port.
            // Otherwise only Positioning depends on the count of Calleno spindles.
            if (Machine.isSerialServo == false || Machine.SerialServo.SpindlePortNoList.Count == 0)
            {
                CustomApi.ChangeFenuBtnAttr("AccDecleration","Enabled", "False");
                CustomApi.ChangeFenuBtnAttr("Positioning", "Enabled", "False");
                CustomApi.ChangeFenuBtnAttr("Tapping", "Enabled", "False");
            }
            else
            {
                // This branch runs only when isSerialServo is true, so it relies on InitComponent
                // having created the positioning display. The || short-circuit reads
                // SpindlePortNoList only when a serial servo exists.
                if (m_SpindlePositioningAdjustDisplay.CallenoSpindleCount == 0)
                {
                    CustomApi.ChangeFenuBtnAttr("Positioning", "Enabled", "False");
                }
            }
        }

        private void DoExitAdjust(object sender, EventArgs e)
        {
            // Exit does nothing while no tool has been selected.
            if (m_CurAdjustDisplay == null)
                return;

            // If an adjustment is running, Cancel leaves it running and stays on the tool. OK
            // aborts the API before the display exits.
            if (m_CurAdjustDisplay.isExecutingAdjustment)
            {
                DialogResult result = ShowMessageBox.Show(
                           ResMap.Lookup("MMI::AdjustApplication::WarningStopAdjustment"),
                           ResMap.Lookup("MMI::AdjustApplication::Warnning"),
                           MMI_MessageBox.InputButton.OKCancel
                    );

                if (result == DialogResult.Cancel)
                    return;

                m_CurAdjustAPI.Abort();
            }

            // The current pair is not cleared on exit, so it stays selected after returning to the
            // AdjustMenu fenu.
            m_CurAdjustDisplay.ExitAdjust();
            RaiseChangeFenu(this, new HintEventArgs("AdjustMenu"));
        }

        private void DoShowAccDecAdjust(object sender, EventArgs e)
        {
            // This is null when InitComponent found no serial servo.
            if (m_SpindleAccDecAdjustAPI == null)
                return;
                        
            // Spindle tools open only when Machine.Status.isEnableAdjust allows it; otherwise a
            // warning is shown and nothing is selected.
            if (!Machine.Status.isEnableAdjust)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::ModeNotSupport"),
                                    ResMap.Lookup("MMI::AdjustApplication::Warnning"));
                return;
            }

            // The pair is assigned before Show. If Show returns false, the pair remains current
            // but the fenu is not changed.
            m_CurAdjustDisplay = m_SpindleAccDecAdjustDisplay;
            m_CurAdjustAPI = m_SpindleAccDecAdjustAPI;

            if (m_CurAdjustDisplay.Show())
            {
                RaiseChangeFenu(this, new HintEventArgs("AdjustNext"));
                // SetPosition is hidden here and for tapping; only positioning shows it.
                CustomApi.ChangeFenuBtnAttr("SetPosition", "Visible", "False");
            }
            else
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::SerialServo::UpdateSerialData"));
            }
        }

        private void DoShowPositionAdjust(object sender, EventArgs e)
        {
            if (m_SpindlePositioningAdjustDisplay == null)
                return;

            if (!Machine.Status.isEnableAdjust)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::ModeNotSupport"),
                                    ResMap.Lookup("MMI::AdjustApplication::Warnning"));
                return;
            }

            m_CurAdjustAPI = m_SpindlePositioningAdjustAPI;
            m_CurAdjustDisplay = m_SpindlePositioningAdjustDisplay;

            if (m_CurAdjustDisplay.Show())
            {
                RaiseChangeFenu(this, new HintEventArgs("AdjustNext"));
                // Positioning is the only tool that offers the SetPosition action, which is
                // handled by DoSetSpindlePosition.
                CustomApi.ChangeFenuBtnAttr("SetPosition", "Visible", "True");
            }
            else
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::SerialServo::UpdateSerialData"));
            }
        }

        private void DoShowTappingAdjust(object sender, EventArgs e)
        {
            if (m_SpindleTappingAdjustDisplay == null)
                return;

            if (!Machine.Status.isEnableAdjust)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::ModeNotSupport"),
                                    ResMap.Lookup("MMI::AdjustApplication::Warnning"));
                return;
            }

            m_CurAdjustAPI = m_SpindleTappingAdjustAPI;
            m_CurAdjustDisplay = m_SpindleTappingAdjustDisplay;

            if (m_CurAdjustDisplay.Show())
            {
                RaiseChangeFenu(this, new HintEventArgs("AdjustNext"));
                CustomApi.ChangeFenuBtnAttr("SetPosition", "Visible", "False");
            }
            else
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::SerialServo::UpdateSerialData"));
            }
        }

        private void DoShowBallBarAdjust(object sender, EventArgs e)
        {
            if (m_BallBarAdjustDisplay == null)
                return;

            m_CurAdjustAPI = m_BallBarAdjustAPI;
            m_CurAdjustDisplay = m_BallBarAdjustDisplay;

            // Unlike the spindle tools, this checks neither the mode nor the result of Show; the
            // mode is still checked in DoExecuteAdjustment.
            m_CurAdjustDisplay.Show();
            RaiseChangeFenu(this, new HintEventArgs("BallBarAdjustNext"));
        }

        private void DoSetSpindlePosition(object sender, EventArgs e)
        {
            if (m_SpindlePositioningAdjustDisplay == null)
                return;

           // Setting the spindle position needs an OK from the user; Cancel leaves the position
           // untouched.
           DialogResult result= ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::ConfirmSetPosition"),
                                      ResMap.Lookup("MMI::AdjustApplication::Warnning"), 
                                      MMI_MessageBox.InputButton.OKCancel);

           if (result == DialogResult.OK)
           {
               // SetSpindlePosition returning true leads to the success message and false leads to
               // the fail message.
               if (m_SpindlePositioningAdjustDisplay.SetSpindlePosition())
               {
                   ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::SetSpindleAngleSuccess"));
               }
               else
               {
                   ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::SetSpindleAngleFail"));
               }
           }
        }
        #endregion
  
        #region CommonFenu
        private void DoGenerateAdjustCode(object sender, EventArgs e)
        {
            // Delegates to whichever display the last show action selected.
            m_CurAdjustDisplay.GenerateAdjustCode();            
        }

        private void DoExecuteAdjustment(object sender, EventArgs e)
        {
            // Execution stops early when no pair is selected, when the current display is already
            // executing, or when the machine mode does not allow adjustment.
            if (m_CurAdjustAPI == null)
                return;

            if (m_CurAdjustDisplay.isExecutingAdjustment)
                return;

            if (!Machine.Status.isEnableAdjust)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::ModeNotSupport"),
                                    ResMap.Lookup("MMI::AdjustApplication::Warnning"));
                return;
            }

            DialogResult result = ShowMessageBox.Show(
                       ResMap.Lookup("MMI::AdjustApplication::WarnningDescripotion"), 
                       ResMap.Lookup("MMI::AdjustApplication::Warnning"),
                       MMI_MessageBox.InputButton.OKCancel
            );

            if (result == DialogResult.OK)
            {
                // Send Parameter To API
                List<object> paramList = m_CurAdjustDisplay.GetAdjustParamList();            

                // The display's FinishAdjustment is handed to the API as its completion callback.
                // If Start returns false, the display is not switched to executing.
                if (m_CurAdjustAPI.Start(paramList, m_CurAdjustDisplay.FinishAdjustment) == false)
                    return;

                // Execute Adjustment
                m_CurAdjustDisplay.ExecuteAdjustment();
            }
        }  

        private void DoAbortExecution(object sender, EventArgs e)
        {
            if (m_CurAdjustAPI == null)
                return;

            DialogResult result = ShowMessageBox.Show(
                       ResMap.Lookup("MMI::AdjustApplication::WarningStopAdjustment"),
                       ResMap.Lookup("MMI::AdjustApplication::Warnning"),
                       MMI_MessageBox.InputButton.OKCancel
                );

            if (result == DialogResult.OK)
            {
                // On OK, the CNC is reset first and the current API is aborted afterwards.
                Calleno.OpenCNC.Cnc.ResetCNC();

                m_CurAdjustAPI.Abort();
            }
        }
        #endregion 

        #region "BallBar Adjust"

        private void DoBallbarZoomIn(object sender, EventArgs e)
        {
            // The null check covers only the ball-bar display; the zoom is then applied to the
            // current display cast to BallBarAdjustDisplay.
            if (m_BallBarAdjustDisplay == null)
                return;
            (m_CurAdjustDisplay as BallBarAdjustDisplay).ZoomIn();
        }

        private void DoBallbarZoomOut(object sender, EventArgs e)
        {
            if (m_BallBarAdjustDisplay == null)
                return;
            (m_CurAdjustDisplay as BallBarAdjustDisplay).ZoomOut();
        }

        #endregion

        public override void SetChildFocus()
        {
            // Focus goes to the browser so that key input reaches the adjustment page.
            m_OCBAdjust.Focus();
        }

        protected override void OnResize(EventArgs e)
        {
            // The null check matters because a resize can happen before InitComponent has created
            // the browser.
            Rectangle rect = base.GetClientRect();
            if (m_OCBAdjust != null)
            {
                m_OCBAdjust.Location = new Point(rect.X, rect.Y);
                m_OCBAdjust.Size = new Size(rect.Width, rect.Height);
            }

            // The base handler runs after the browser has been fitted to the client rectangle.
            base.OnResize(e);
        }

        // OCBrowser Event handler
        private void m_OCBAdjust_OnHintChanged(Object sender, OCBrowser.HintChangedEventArgs e)
        {
            if (m_CurAdjustDisplay == null)
                return;

            // The hint text comes from the current display's OCB_OnHintChanged, not from the event
            // args.
            RaisePutHint(this, new ScreenBase.HintEventArgs(m_CurAdjustDisplay.OCB_OnHintChanged()));
        }

        private void m_OCBAdjust_OnValueChanged(Object sender, OCBrowser.BrowserEventArgs e)
        {
            if (m_CurAdjustDisplay == null)
                return;

            // Only the name of the changed component is passed, and the display reads the value
            // itself.
            m_CurAdjustDisplay.OCB_OnValueChanged(e.ComponentName);
        }
        
        // Adjust Event handler
        private void m_AdjustDisplay_OnFinishAdjustment( AdjustEnum.EAdjustState adState)
        {
            // Abort and fail each show their own message; success and any other state finish
            // silently.
            switch (adState)
            {
                case AdjustEnum.EAdjustState.AD_ABORT:
                    {
                        ShowMessageBox.Show(
                            ResMap.Lookup("MMI::AdjustApplication::UserAbort"));
                    }
                    break;          
                case AdjustEnum.EAdjustState.AD_FAIL:           
                    {
                        ShowMessageBox.Show(
                            ResMap.Lookup("MMI::AdjustApplication::UnExpectedFail"));
                    }
                    break;

                case AdjustEnum.EAdjustState.AD_SUCCESS:
                default:
                    break;
            }
        }
    }
}

/*
 * A settings screen that hosts an OCBrowser page from ParamSet.xml showing the date, time and unit
 * mode. A 300 ms timer runs only while the screen is shown and writes the clock and CNC state 13
 * into the page. Edit requests are gated by the "EditSystemSet" right. When an editor closes, the
 * focused field's text sets the system date or time, or runs a metric or inch G-code.
 * InitComponent must run first, since it creates the browser and the timer the other handlers use.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using static Calleno.MMICommon.Paths;

namespace Calleno.MMICommon
{
  public class Scr_SystemSet : ScreenBase
  {
    private OCBrowser OCB_ParamSet;
    /// <summary>
    /// This instance is replaced in InitComponent before it is ever wired to a handler.
    /// </summary>
    private Timer tmr_300ms = new Timer();

    /**
    * @brief Constructor.
    * @remark Creates screen and initializes function action dictionary.
    */
    public Scr_SystemSet()
    {
      // create a new screen
      CreateScreen();

      // initialize function action dictionary
      InitFenuActionDic();
    }

    /**
    * @brief Create a new screen.
    */
    private void CreateScreen()
    {
      ScreenName = "Scr_SystemSet";
    }

    #region "DICTIONARY FUNCTION"

    private void InitFenuActionDic()
    {
      AddAction("DoSystemSet", new DoActionHandler(DoSystemSet));

    }

    //**************************************
    //  Screen functions
    private void DoSystemSet(object sender, EventArgs e)
    {
      RaiseSwitchScreen(this, false);
    }

    #endregion DICTIONARY FUNCTION

    #region "OCB control event"

    private void OCB_ParamSet_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
    {
      // Without the "EditSystemSet" right, the request is marked handled and only an input-line
      // request is raised.
      bool isEditParamSet = AuthoManager.CheckActionValid("EditSystemSet");

      if (isEditParamSet != true)
      {
        RaiseReadInputLine(this, this);
        e.bHandled = true;
        return;
      }

      // An empty value in the background browser's Inl_Inputbox also marks the request handled.
      if (CustomApi.OCB_Backgnd.ComponentProperty["Inl_Inputbox.Value"] == "")
      {
        e.bHandled = true;
      }
    }

    private void OCB_ParamSet_OnEditorClose(object sender, OCBrowser.EditorCloseEventArgs e)
    {
      int NewMode;
      int CntlType;
      String text;
      bool bIsSuccess = false;
      bool bTimeValid = false;
      DateTime dt = DateTime.Now;

      // Example: with focus on "Inp_DateSetMonth" this reads "Inp_DateSetMonth.Value".
      text = OCB_ParamSet.ComponentProperty[m_FocusComponent + ".Value"];
      text = text.Trim();

      // Only the edited part changes; the other two come from DateTime.Now captured on entry.
      // Non-numeric text or a value above 32767 makes Convert.ToInt16 throw, which shows the date
      // error, as does a false result from SetSystemDate.
      if (m_FocusComponent.StartsWith("Inp_DateSet"))
      {

        try
        {
          switch (m_FocusComponent)
          {
            case "Inp_DateSetYear":
              bIsSuccess = Tools.WinOS.SetSystemDate(Convert.ToInt16(text), Convert.ToInt16(dt.Month), (Convert.ToInt16(dt.Day)));
              break;
            case "Inp_DateSetMonth":
              bIsSuccess = Tools.WinOS.SetSystemDate(Convert.ToInt16(dt.Year), Convert.ToInt16(text), (Convert.ToInt16(dt.Day)));
              break;
            case "Inp_DateSetDay":
              bIsSuccess = Tools.WinOS.SetSystemDate(Convert.ToInt16(dt.Year), Convert.ToInt16(dt.Month), (Convert.ToInt16(text)));
              break;
          }
        }
        catch
        {
          ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::DateInputError"), ResMap.Lookup("MMI::Parameter::Title"));
          OCB_ParamSet.Focus();

          return;
        }

        if (!bIsSuccess)
        {
          ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::DateInputError"), ResMap.Lookup("MMI::Parameter::Title"));
          OCB_ParamSet.Focus();

          return;
        }
      }

      // Same scheme as the date: the edited field is combined with the current hour, minute or
      // second, and a parse failure or a false result both show the time error.
      if (m_FocusComponent.StartsWith("Inp_TimeSet"))
      {
        try
        {
          switch (m_FocusComponent)
          {
            case "Inp_TimeSetHour":
              bTimeValid = Tools.WinOS.SetSystemTime(Convert.ToInt16(text), Convert.ToInt16(dt.Minute), Convert.ToInt16(dt.Second));
              break;
            case "Inp_TimeSetMinute":
              bTimeValid = Tools.WinOS.SetSystemTime(Convert.ToInt16(dt.Hour), Convert.ToInt16(text), Convert.ToInt16(dt.Second));
              break;
            case "Inp_TimeSetSecond":
              bTimeValid = Tools.WinOS.SetSystemTime(Convert.ToInt16(dt.Hour), Convert.ToInt16(dt.Minute), Convert.ToInt16(text));
              break;
          }
        }
        catch
        {
          ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::TimeInputError"), ResMap.Lookup("MMI::Parameter::Title"));
          OCB_ParamSet.Focus();

          return;
        }
        if (!bTimeValid)
        {
          ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::TimeInputError"), ResMap.Lookup("MMI::Parameter::Title"));
          OCB_ParamSet.Focus();

          return;
        }
      }

      // The unit change is refused while the machine is busy. Values other than 0 and 1 do
      // nothing.
      if (m_FocusComponent == "Inp_OpMode")
      {
        CntlType = Machine.Param.ControlType;

        if (Machine.Status.isNotBusy)
        {
          NewMode = Utility.IntParse(OCB_ParamSet.ComponentProperty["Inp_OpMode.Value"]);
          switch (NewMode)
          {
            case 0:		//Metric
              // Control types 2 and 3 use G21/G20, all others G71/G70; example: NewMode 1 with
              // type 3 runs "G20".
              if (CntlType == 2 || CntlType == 3)
              {
                Cnc.ExecuteBlocks("G21");
              }
              else
                Cnc.ExecuteBlocks("G71");
              break;

            case 1:		//Inch
              if (CntlType == 2 || CntlType == 3)
              {
                Cnc.ExecuteBlocks("G20");
              }
              else
                Cnc.ExecuteBlocks("G70");
              break;
          }
        }
        else
        {
          ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::CannotModifyOp"), ResMap.Lookup("MMI::Parameter::Title"));
        }
      }
    }

    private void OCB_ParamSet_OnErrorMessage(object sender, OCBrowser.ErrorMessageEventArgs e)
    {
      OnErrorMessage(e);
      OCB_ParamSet.Focus();
    }

    private void OCB_ParamSet_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
    {
      RaisePutHint(this, new HintEventArgs(this.OCB_ParamSet.HintLine));
    }

    /// <summary>
    /// Marks the event handled so the browser does not report it again, then shows the message
    /// under the browser warning title.
    /// </summary>
    private void OnErrorMessage(OCBrowser.ErrorMessageEventArgs e)
    {
      e.bHandled = true;
      ShowMessageBox.Show(e.ErrorMessageID, ResMap.Lookup("OCBrowser::WarningMsgBoxTitle"));
    }

    #endregion "OCB Control event"

    #region ScreenBase Control

    public override void SetChildFocus()
    {
      OCB_ParamSet.Focus();
    }

    public override void ScreenKeyDown(object sender, KeyEventArgs e)
    {
      if (e.KeyData == Keys.F9)
      {
        // F9 opens the help page for this screen; other keys are ignored here.
        RaiseShowHelp(this, new ScreenBase.CncHelpEventArgs(@"HelpParamSet.htm",""));
      }
        
    }
      
    #endregion

    #region ScreenBase Events

    public override void On_Load(object sender, EventArgs e)
    {
      OCB_ParamSet.LoadPage(Paths.Res.RePath(@"\Common\AppData\ParamSet.xml"), true);
      OCB_ParamSet.Visible = true;
    }

    public override void On_Show(object sender, ActionEventArgs e)
    {

      PutMainTitle(OpenCNC.ResMap.Lookup("MMI::Parameter::Title")); ;

      // The font size is pushed again on every show, so changes made elsewhere appear here.
      OCB_ParamSet.ComponentProperty["Inp_ProgFontSize.Value"] = MMIConfig.ScrParam_ProgFontSize.ToString();

      OCB_ParamSet.RefreshEnabled = true;
      // Refresh and the timer start together here and stop together in On_Hide.
      tmr_300ms.Enabled = true;
    }

    public override void On_Hide(object sender, ActionEventArgs e)
    {
      tmr_300ms.Enabled = false;
      OCB_ParamSet.RefreshEnabled = false;
    }

    #endregion


    private void tmr_300ms_Tick(object sender, EventArgs e)
    {
      DateTime dt = DateTime.Now;

      OCB_ParamSet.ComponentProperty["Inp_DateSetYear.Value"] = dt.Year.ToString();

      OCB_ParamSet.ComponentProperty["Inp_DateSetMonth.Value"] = dt.Month.ToString();

      OCB_ParamSet.ComponentProperty["Inp_DateSetDay.Value"] = dt.Day.ToString();

      // Time parts are zero-padded to two digits (9 becomes "09"); date parts are not (month 3
      // stays "3").
      OCB_ParamSet.ComponentProperty["Inp_TimeSetHour.Value"] = dt.Hour.ToString("00");

      OCB_ParamSet.ComponentProperty["Inp_TimeSetMinute.Value"] = dt.Minute.ToString("00");

      OCB_ParamSet.ComponentProperty["Inp_TimeSetSecond.Value"] = dt.Second.ToString("00");

      OCB_ParamSet.ComponentProperty["Inp_OpMode.Value"] = Cnc.State[13].ToString(); //0 : Metric, 1 : Inch

    }

    public override void InitComponent()//For RunTime Init
    {
      // isLoaded stops a second call from creating duplicate controls and event subscriptions.
      if (isLoaded)
      {
        return;
      }

      // Create Windows Controls
      this.OCB_ParamSet = new OCBrowser();
      this.tmr_300ms = new Timer();
      AddBrowserControlIntoScreen(this.OCB_ParamSet);

      // Set Control Layout
      this.OCB_ParamSet.HStretch = Tools.ReLayout.HStretch;
      this.OCB_ParamSet.VStretch = Tools.ReLayout.VStretch;
      // Control initial size
      this.OCB_ParamSet.Size = new System.Drawing.Size(this.Width, this.Height);
      this.OCB_ParamSet.Text = "OCB_ParamSet";

      this.OCB_ParamSet.OnRequestEdit += new OCBrowser.RequestEditEventHandler(OCB_ParamSet_OnRequestEdit);
      this.OCB_ParamSet.OnEditorClose += new OCBrowser.EditorCloseEventHandler(OCB_ParamSet_OnEditorClose);
      this.OCB_ParamSet.OnErrorMessage += new OCBrowser.ErrorMessageEventHandler(OCB_ParamSet_OnErrorMessage);
      this.OCB_ParamSet.OnHintChanged += new OCBrowser.HintChangedEventHandler(OCB_ParamSet_OnHintChanged);

      this.tmr_300ms.Interval = 300;
      // Both stay off until On_Show, so no updates run before the screen is visible.
      this.OCB_ParamSet.RefreshEnabled = false;
      this.OCB_ParamSet.BringToFront();
      this.tmr_300ms.Enabled = false;

      this.tmr_300ms.Tick += new EventHandler(tmr_300ms_Tick);

      // Called directly so the page is loaded as soon as the controls exist.
      On_Load(this, null);
    }


  }
}

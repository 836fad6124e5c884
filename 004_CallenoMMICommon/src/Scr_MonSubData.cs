/*
 * Shows a monitoring page for one of two axis groups, loaded from an XML layout into an
 * OB_Extension browser, and lets the operator edit feedrate, spindle speed, part counts and HSHP
 * levels in it. InitComponent builds the browser and a 100 ms timer once; On_Show starts the timer
 * and browser refresh, and On_Hide stops both. Each timer tick copies CNC system variables, PLC
 * registers and spindle sync status into component captions and values for the group chosen
 * through the DoGCodeSwitch action. Edits flow from the browser's focus and edit-request events
 * through the input line into CNC variables or back into the page.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.OBControl;

namespace Calleno.MMICommon
{
    public class Scr_MonSubData : ScreenBase
    {
		#region Declare
		private OB_Extension OCB_MonData;
		private Timer tmr_100ms;
        #endregion

		/// <summary>
		/// Value the focused field showed when the last edit request came in.
		/// </summary>
		private string OldString = ""; 
		/// <summary>
		/// Name of the browser component that last took focus; edit requests act on this field.
		/// </summary>
		private string m_CurrentField;

		/// <summary>
		/// Is 0 or 1 and is toggled by DoGCodeSwitch. CNC system variables are read and written
		/// with this value plus one as the group index.
		/// </summary>
		private int m_byAxisGroupID = 0; 
        /// <summary>
        /// Line number at which the second group's program starts. It is set through
        /// SecondGroupStartLineNo and subtracted from break-point lines while group index 1 is
        /// shown.
        /// </summary>
        private int m_iSecondGroupStartLineNo = 0; 
		#region Contructor
        public Scr_MonSubData()
        {
            CreateScreen();
            PreLoad();
        }
        #endregion
        
		/// <summary>
		/// Runs its body only while isLoaded is false. The timer starts disabled and browser
		/// refresh stays off until On_Show. The page is loaded last through On_Load, once the
		/// browser exists.
		/// </summary>
		public override void InitComponent()
		{
			if (isLoaded == false)
			{
				OCB_MonData = new OB_Extension();
				tmr_100ms = new Timer();
				tmr_100ms.Enabled = false;
				tmr_100ms.Interval = 100;
				tmr_100ms.Tick += new EventHandler(tmr_100ms_Tick);
				AddBrowserControlIntoScreen((OCBrowser)OCB_MonData);

				OCB_MonData.HStretch = Calleno.MMICommon.Tools.ReLayout.HStretch;
				OCB_MonData.VStretch = Calleno.MMICommon.Tools.ReLayout.VStretch;
				OCB_MonData.Location = new Point(0, 0);
				OCB_MonData.Size = new Size(this.Width, this.Height);
				OCB_MonData.BorderStyle = BorderStyle.None;
				OCB_MonData.OnFocusChanged += new OCBrowser.BrowserEventHandler(OCB_MonData_OnFocusChanged);
				OCB_MonData.OnRequestEdit += new OCBrowser.RequestEditEventHandler(OCB_MonData_OnRequestEdit);
				OCB_MonData.RefreshEnabled = false;
				this.On_Load(this, null);
			}
		}


		private void CreateScreen()
		{
			this.ClientSize = Calleno.MMICommon.Tools.ReLayout.Size(724, 410);
			this.ScreenName = "Scr_MonSubData";
		}

		#region Screen Events
		
		protected override void OnResize(EventArgs e)
		{
			// OCB_MonData is null until InitComponent runs, so a resize before that only reaches
			// the base class.
			Rectangle clientRect = base.GetClientRect();
			if (OCB_MonData != null)
			{
				OCB_MonData.Location = new Point(0, 0);
				OCB_MonData.Size = new Size(clientRect.Width, clientRect.Height);
			}
			base.OnResize(e);
		}
       public override void On_Load(object sender, EventArgs e)
        {
            // The XML defines the components whose names, such as Inp_FeedrateValue or
            // Lab_BreakToolN, the rest of this class reads and writes.
            OCB_MonData.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\MonGData.xml"), true);
        }

        public override void On_Show(object sender, ActionEventArgs e)
        {

			// The timer starts first, so refreshes begin as soon as the page shows. Browser
			// refresh is switched on last, after visibility and coordinate updates are set.
			tmr_100ms.Enabled = true;
			OCB_MonData.Focus();

			// The spindle load labels and displays for spindles 1 to 6 are made visible only on
			// serial servo machines; nothing here hides them otherwise.
			if (Machine.isSerialServo)
			{
				OCB_MonData.ComponentProperty["Lab_Loading.Visible"] = "True";
				OCB_MonData.ComponentProperty["Dis_S1Loading.Visible"] = "True";
				OCB_MonData.ComponentProperty["Lab_S1Percent.Visible"] = "True";
				OCB_MonData.ComponentProperty["Dis_S2Loading.Visible"] = "True";
				OCB_MonData.ComponentProperty["Lab_S2Percent.Visible"] = "True";
				OCB_MonData.ComponentProperty["Dis_S3Loading.Visible"] = "True";
				OCB_MonData.ComponentProperty["Lab_S3Percent.Visible"] = "True";
				OCB_MonData.ComponentProperty["Dis_S4Loading.Visible"] = "True";
				OCB_MonData.ComponentProperty["Lab_S4Percent.Visible"] = "True";
				OCB_MonData.ComponentProperty["Dis_S5Loading.Visible"] = "True";
				OCB_MonData.ComponentProperty["Lab_S5Percent.Visible"] = "True";
				OCB_MonData.ComponentProperty["Dis_S6Loading.Visible"] = "True";
				OCB_MonData.ComponentProperty["Lab_S6Percent.Visible"] = "True";
			}

            // HSHP speed and smoothing inputs are shown only on mill machines, where they are
            // seeded from the current CNC parameters each time the screen shows.
            if (Machine.isMill)
            {
                OCB_MonData.ComponentProperty["Lab_HSHPSpeedLevel.Visible"] = "true";
                OCB_MonData.ComponentProperty["Lab_HSHPSmoothLevel.Visible"] = "true";
                OCB_MonData.ComponentProperty["Inp_HSHPSpeedLevel.Visible"] = "true";
                OCB_MonData.ComponentProperty["Inp_HSHPSmoothLevel.Visible"] = "true";
                OCB_MonData.ComponentProperty["Inp_HSHPSpeedLevel.Value"] = Cnc.Param.SpeedLevel.ToString();
                OCB_MonData.ComponentProperty["Inp_HSHPSmoothLevel.Value"] = Cnc.Param.SmoothLevel.ToString();
            }
            else
            {
                OCB_MonData.ComponentProperty["Lab_HSHPSpeedLevel.Visible"] = "false";
                OCB_MonData.ComponentProperty["Lab_HSHPSmoothLevel.Visible"] = "false";
                OCB_MonData.ComponentProperty["Inp_HSHPSpeedLevel.Visible"] = "false";
                OCB_MonData.ComponentProperty["Inp_HSHPSmoothLevel.Visible"] = "false";
                
            }

			OCB_MonData.UpdateCoordData(true);

			OCB_MonData.RefreshEnabled = true;
        }
        public override void On_Hide(object sender, ActionEventArgs e)
        {
			// Any open panel is hidden and cleared first. Then the timer, coordinate updates and
			// browser refresh are stopped, undoing On_Show.
			if (ActivePanel != null)
			{
				DoHide(ActivePanel);
				ActivePanel = null;
			}
			tmr_100ms.Enabled = false;

			OCB_MonData.UpdateCoordData(false);
			OCB_MonData.RefreshEnabled = false;
        }

        public override void SetChildFocus()
		{
			OCB_MonData.Focus();
		}

		#endregion
        public override void ReadInputLine(string Value)
		{
			InputLineValue = Value;
			try
			{
				double d = Convert.ToDouble(InputLineValue);
			}
			catch
			{
				InputLineValue = "";
			}
		}

		public override void ProcessAction(object sender, ActionEventArgs e)
		{
			switch (e.Action)
			{
				// Flips between group 0 and 1. Example: 1 becomes 2, then 2 % 2 gives 0. The next
				// timer tick shows the other group's data.
				case "DoGCodeSwitch":
					m_byAxisGroupID += 1;
					m_byAxisGroupID %= 2;
					break;
				// Stores the current spindle offset as the new reference that later sync status
				// readings are measured against.
				case "DoSetDeltaAngle":
					SpindleSync.SetDeltaAngle();
					break;
			}
		}
        #region OCB Event

        private void OCB_MonData_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            // Remembered so that the next edit request knows which component to change.
            this.m_CurrentField = e.ComponentName;
        }

        private void OCB_MonData_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            try
            {
                // The focused field's current value is read before RaiseReadInputLine.
                // InputLineValue, read right after that call, is the input this handler works
                // with.
                this.OldString = OCB_MonData.ComponentProperty[this.m_CurrentField + ".Value"];
                this.RaiseReadInputLine(this, this);
                // The request is marked handled before any validation, so it stays handled even
                // when the input is empty or rejected.
                e.bHandled = true;

                // Blank input leaves both the field and the CNC untouched.
                if (this.InputLineValue.Trim().Length == 0)
                    return;
                int feedrateInteger;
                switch (this.m_CurrentField)
                {
                    // Integer and decimal input are checked separately. Integers must be at least
                    // 1 in either mode. Decimals may go down to 0.001 in G95 mode but must be at
                    // least 1 otherwise; for example, 0.5 is written in G95 mode but rejected with
                    // a message in the other mode. Accepted values go to system variable 1822 of
                    // the selected group; a break after a message skips the write.
                    case "Inp_FeedrateValue":
                        if (Utility.isPositiveInt(this.InputLineValue))
                        {
                            feedrateInteger = Convert.ToInt32(this.InputLineValue);
							// G95 mode writes the integer as is, while the other mode converts it
							// to double. Each mode shows its own message key for a value below 1.
							if(Machine.Param.isG95FeedMode)
							{
								if (feedrateInteger < 1)
								{
									ShowMessageBox.Show(ResMap.Lookup("MMI::Run::BLU_FeedrateToless"),
									ResMap.Lookup("MMI::Run::Title"));
									break;
								}
								Cnc.SystemVar[m_byAxisGroupID + 1, 1822] = feedrateInteger;
							}
							else
							{
                            if (feedrateInteger < 1)
                            {
								ShowMessageBox.Show(ResMap.Lookup("MMI::Run::FeedrateToless"),
									ResMap.Lookup("MMI::Run::Title"));
                                break;
                            }
                            Cnc.SystemVar[m_byAxisGroupID + 1, 1822] = Convert.ToDouble(feedrateInteger);
							}
                            
                        }
						else
						{
							// Input that is neither a positive integer nor a number throws here,
							// and the outer catch drops the edit without a message.
							double fVal =  Convert.ToDouble(this.InputLineValue);
						    if (Machine.Param.isG95FeedMode)
							{
								if (fVal < 0.001)
								{
									ShowMessageBox.Show(ResMap.Lookup("MMI::Run::BLU_FeedrateToless"),
									ResMap.Lookup("MMI::Run::Title"));
									break;
								}
							}
							else
							{
							    if (fVal < 1)
							    {
									ShowMessageBox.Show(ResMap.Lookup("MMI::Run::FeedrateToless"),
										ResMap.Lookup("MMI::Run::Title"));
								    break;
							   }
							}

							Cnc.SystemVar[m_byAxisGroupID + 1, 1822] = Convert.ToDouble(this.InputLineValue);
						}
                        break;
                   case "Inp_SpindleValue":
                       // Spindle speed goes to system variable 1823 of the selected group without
                       // a range check.
                       Cnc.SystemVar[m_byAxisGroupID + 1, 1823] = Utility.IntParse(this.InputLineValue);
                       break;
                    // The part-count fields change only the page value, and only when AuthoManager
                    // allows the matching action; the CNC is not written here.
                    case "Inp_TotalAcumPartCount":
                        if (!AuthoManager.CheckActionValid("EditTotalAcumPartCount"))
                            break;
                        this.OCB_MonData.ComponentProperty[this.m_CurrentField + ".Value"] = this.InputLineValue;
                        break;
                    case "Inp_AcumPartCount":
                        if (!AuthoManager.CheckActionValid("EditAcumPartCount"))
                            break;
                        this.OCB_MonData.ComponentProperty[this.m_CurrentField + ".Value"] = this.InputLineValue;
                        break;
                    case "Inp_RequiredPartCount":
                        if (!AuthoManager.CheckActionValid("EditRequiredPartCount"))
                            break;
                        this.OCB_MonData.ComponentProperty[this.m_CurrentField + ".Value"] = this.InputLineValue;
                        break;
                    case "Inp_HSHPSpeedLevel":
                    case "Inp_HSHPSmoothLevel":
                        if (!AuthoManager.CheckActionValid("EditHSHPLevel"))
                            break;
                        // While the machine is busy the level is not changed, and return leaves
                        // the handler right after the message.
                        if(Machine.Status.isBusy)
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Run::CannotInput"),
                                ResMap.Lookup("OCBrowser::HSHPLevelInpTitle"));
                            return;
                        }
                        
                        if (m_CurrentField == "Inp_HSHPSpeedLevel")
                        {
                            // The page shows the parameter as read back after the write, not the
                            // typed text.
                            Cnc.Param.SpeedLevel = Utility.FastIntParse(this.InputLineValue);
                            OCB_MonData.ComponentProperty[this.m_CurrentField + ".Value"] = Cnc.Param.SpeedLevel.ToString();
                        }
                        else 
                        {
                            Cnc.Param.SmoothLevel = Utility.FastIntParse(this.InputLineValue);
                            OCB_MonData.ComponentProperty[this.m_CurrentField + ".Value"] = Cnc.Param.SmoothLevel.ToString();
                        }
                        break;
                    // Any other focused field simply takes the typed text as its value.
                    default:
                        OCB_MonData.ComponentProperty[this.m_CurrentField + ".Value"] = this.InputLineValue;
                        break;
                }

            }
            catch 
            {
            }
        }
       
        #endregion

        #region Private Methods

        private void RefershGcode()
        {
            
            // Dumps 15 consecutive system variables, starting at 1833, for the selected group.
            // Indices 0 to 3 and 6 to 14 are formatted as G-codes, while indices 4 and 5 pick the
            // feed and unit mode text.
            object[] gCode = Cnc.SystemVar.Dump(m_byAxisGroupID+1, 1833, 15);
            int CtrlType = Machine.Param.ControlType;

            // Each table has one entry per control type 0 to 3; control types 4 and above are read
            // as 0 below.
            string[] UnitMode = new String[] { "G70" ,"G70", "G20", "G20" };
            string[] UnitMode_Reverse = new String[] { "G71" ,"G71", "G21", "G21" };
            string[] FeedRateMode = new String[] { "G94", "G94", "G98", "G94" };
            string[] FeedRateMode_Reverse = new String[] { "G95", "G95", "G99", "G95" };
			
			this.OCB_MonData.ComponentProperty["Lab_AxesGroupTitle.Caption"] = "$"+ (m_byAxisGroupID + 1).ToString();
            this.OCB_MonData.ComponentProperty["Val_Interpolation.Caption"] = Format.ToGCode(gCode[0].ToString());
            this.OCB_MonData.ComponentProperty["Val_WorkPlane.Caption"] = Format.ToGCode(gCode[1].ToString());
            this.OCB_MonData.ComponentProperty["Val_AbsRelMode.Caption"] = Format.ToGCode(gCode[2].ToString());
            this.OCB_MonData.ComponentProperty["Val_2ndStroke.Caption"] = Format.ToGCode(gCode[3].ToString());

            if (CtrlType >= 4)
                CtrlType = 0;

            
            // Example: with control type 2, a feed mode value of 94 shows G98 and any other value
            // shows G99. A unit value of 70 shows G20; any other value shows G21.
            if (Convert.ToInt32(gCode[4]) == 94)
                this.OCB_MonData.ComponentProperty["Val_FeedRate.Caption"] = FeedRateMode[CtrlType];
            else
                this.OCB_MonData.ComponentProperty["Val_FeedRate.Caption"] = FeedRateMode_Reverse[CtrlType];

            if (Convert.ToInt32(gCode[5]) == 70)
                this.OCB_MonData.ComponentProperty["Val_Unit.Caption"] = UnitMode[CtrlType];
            else
                this.OCB_MonData.ComponentProperty["Val_Unit.Caption"] = UnitMode_Reverse[CtrlType];

            this.OCB_MonData.ComponentProperty["Val_ToolDiaComp.Caption"] = Format.ToGCode(gCode[6].ToString());
            this.OCB_MonData.ComponentProperty["Val_TooLenComp.Caption"] = Format.ToGCode(gCode[7].ToString());
            this.OCB_MonData.ComponentProperty["Val_Scale.Caption"] = Format.ToGCode(gCode[8].ToString());
            this.OCB_MonData.ComponentProperty["Val_ConstSurfSpeed.Caption"] = Format.ToGCode(gCode[9].ToString());
            this.OCB_MonData.ComponentProperty["Val_FeedControl.Caption"] = Format.ToGCode(gCode[10].ToString());
            this.OCB_MonData.ComponentProperty["Val_RotationMode.Caption"] = Format.ToGCode(gCode[11].ToString());
            this.OCB_MonData.ComponentProperty["Val_SpindleCheck.Caption"] = Format.ToGCode(gCode[12].ToString());
            this.OCB_MonData.ComponentProperty["Val_PolarCord.Caption"] = Format.ToGCode(gCode[13].ToString());
            this.OCB_MonData.ComponentProperty["Val_PolarCmd.Caption"] = Format.ToGCode(gCode[14].ToString());
        }

        private void RefershWorkTime()
        {
            // Work Time
            long WorkTime = Cnc.State[9];
            long minute, hour;
            // State 9 is split into hours and leftover minutes, and seconds are dropped. For
            // example, 7384 gives 123 minutes, then hour 2 and minute 3.
            minute = WorkTime / 60;
            hour = minute / 60;
            minute -= hour * 60;
            OCB_MonData.ComponentProperty["Lab_HourValue.Caption"] = hour.ToString();
            OCB_MonData.ComponentProperty["Lab_MinValue.Caption"] = minute.ToString();
        }


        private void RefershSpindelInfo()
        {
 
            // - Spindle related
            long[] spdFeedrate = Machine.Spindle.GetSpindelVal();

            // Elements 0 to 5 become captions SpdOverrideStatus1 to SpdOverrideStatus6, so the
            // returned array must hold at least six values.
            for( int i=0; i<6 ;i++ )
            {
                OCB_MonData.ComponentProperty["Lab_SpdOverrideStatus"+(i+1).ToString()+".Caption"] 
                    =  spdFeedrate[i].ToString();
            }
      
            //主副剛性攻牙
            string strDeltaAngle = "" ;
            string strDiffAngle = "" ;
            // Fills both strings with the reference and deviation angles, each formatted to three
            // decimals.
            SpindleSync.getSyncStatus(ref strDeltaAngle, ref strDiffAngle);
            OCB_MonData.ComponentProperty["Lab_SyncDeltaAngle.Caption"] = strDeltaAngle;
            OCB_MonData.ComponentProperty["Lab_SyncDiffAngle.Caption"] = strDiffAngle;

            //主副主軸負載
            for (int i = 0; i < 6; i++)
            {
                // R registers 5141 to 5146 feed the load displays of spindles 1 to 6.
                int workLoad = Cnc.PLC.RRegister[5141 + i];
                OCB_MonData.ComponentProperty["Dis_S" + (i + 1).ToString() + "Loading.Caption"] = workLoad.ToString();
            }
        }

        private void RefershBreakPointNumber()
        {
            int firstGroupLineNo = 0;
            // Group 0 keeps an offset of 0, while group 1 subtracts the second group's start line.
            if (m_byAxisGroupID > 0)
            {
                firstGroupLineNo = m_iSecondGroupStartLineNo;
            }

            string BreakToolN = Cnc.SystemVar[m_byAxisGroupID + 1, 1616].ToString();
            // The vacant marker is shown as 0.
            if(BreakToolN != CustomApi.CallenoVacant)
                OCB_MonData.ComponentProperty["Lab_BreakToolN.Caption"] = BreakToolN;
            else
                OCB_MonData.ComponentProperty["Lab_BreakToolN.Caption"] = "0";

            string BreakToolL = Cnc.SystemVar[m_byAxisGroupID + 1, 1618].ToString();
            int temp = 0;
            if(BreakToolL != CustomApi.CallenoVacant)
                temp = Convert.ToInt32(BreakToolL);

            if (temp > firstGroupLineNo)
                OCB_MonData.ComponentProperty["Lab_BreakToolL.Caption"] = (temp - firstGroupLineNo).ToString();
            else
                OCB_MonData.ComponentProperty["Lab_BreakToolL.Caption"] = temp.ToString();
        }
        private void RefershFeedrateAndSpindle()
        {
            string fedrate = Cnc.SystemVar[m_byAxisGroupID + 1, 1822].ToString();
            string val = "0";
            // Non-numeric values, and values at or below 0.00001, are shown as 0.
            if (Utility.isNumber(fedrate) && Convert.ToDouble(fedrate) > 0.00001)
            {
                val = fedrate;
            }

            OCB_MonData.ComponentProperty["Inp_FeedrateValue.Value"] = val;

            string spindleSpeed = Cnc.SystemVar[m_byAxisGroupID + 1, 1823].ToString();
            if (spindleSpeed != CustomApi.CallenoVacant)
                OCB_MonData.ComponentProperty["Inp_SpindleValue.Value"] = spindleSpeed;
            else
                OCB_MonData.ComponentProperty["Inp_SpindleValue.Value"] = "0";
        }
        private void tmr_100ms_Tick(object sender, EventArgs e)
        {
            if (OCB_MonData == null)
                return;
            // With the new MMI, only the feed, spindle and break-point values are refreshed; work
            // time, G-codes and spindle info keep their last captions.
            if (Machine.isNewMMI == false)
            {
                RefershWorkTime();
                RefershGcode();
                RefershSpindelInfo();
            }
            RefershFeedrateAndSpindle();
            RefershBreakPointNumber();
        }

        /// <summary>
        /// Write-only property. The value matters only while group index 1 is selected, in
        /// RefershBreakPointNumber.
        /// </summary>
        public int SecondGroupStartLineNo
        {
            set {  this.m_iSecondGroupStartLineNo = value;}
        }
        #endregion


    }
}

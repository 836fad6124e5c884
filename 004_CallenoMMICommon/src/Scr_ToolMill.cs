/*
 * Shows and edits the milling tool offset table in an embedded browser control loaded from an XML
 * page, one page of tools at a time. Each tool has radius geometry, radius wear, length geometry
 * and length wear. When focus changes, the code records the active cell, its tool number and the
 * value it held. ReadInputLine stores the typed text, and closing the editor parses that text,
 * normalizes and range-checks it, applies it as ABS or INC, and writes the tool back. Soft-key
 * actions and page keys call ProcessAction and ScreenKeyDown. A 300 ms timer runs only while the
 * screen is shown and refreshes the page during cycle start.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Calleno.OpenCNC;
using static Calleno.OpenCNC.Cnc;
using Calleno.OpenCNC.Forms;
using static Calleno.MMICommon.MMI_MessageBox;
using Calleno.MMICommon.OBControl;

namespace Calleno.MMICommon
{
	/// <summary>
	/// Class of Screen Mill's Tool table
	/// </summary>
	public class Scr_ToolMill : ScreenBase
	{
		/// <summary>
		/// OCBrowser Tool Table.
		/// </summary>
		private Calleno.MMICommon.OBControl.OB_Extension OCB_ToolTable;
		/// <summary>
		/// OCBrowser control timer loop 300ms.
		/// </summary>
		private System.Windows.Forms.Timer tmr_300ms;

		/// <summary>
		/// how many tools in one page
		/// </summary>
		private int ToolsPerPage = 12;
		/// <summary>
		/// The max number of tool table pages
		/// </summary>
		private int MaxPageCount = 8;

		/// <summary>
		/// The current page number of tool table
		/// </summary>
		private int PageNo;
		/// <summary>
		/// Absolute tool index of the focused cell, PageNo * ToolsPerPage + PageRowNo; on page 1
		/// with 12 tools per page, row 3 gives tool 15.
		/// </summary>
		private int ToolCursorNo;
		/// <summary>
		/// One-based row of the focused cell within the page, parsed from the bracket index in the
		/// component name.
		/// </summary>
		private int PageRowNo;
		/// <summary>
		/// Column part of the focused component name (for example "ToolWear"); the edit, limit and
		/// write-back switches all branch on it.
		/// </summary>
		private string m_ToolFieldName = "";
		/// <summary>
		/// Full component name of the cell being edited; edits and restores of the displayed value
		/// are addressed through it.
		/// </summary>
		private string m_InputFieldName = "";
		/// <summary>
		/// Value the focused cell held before editing; it is written back to the cell whenever an
		/// input is rejected.
		/// </summary>
		private double m_ToolOldValue = 0;
		/// <summary>
		/// Raw text last accepted by ReadInputLine; OnEditorClose parses it, so it must be set
		/// before the editor closes.
		/// </summary>
		private string m_InputLineValue = "";

		/// <summary>
		/// Evaluated once when the screen is constructed; the show actions use it to move the
		/// browser back to the origin on these series.
		/// </summary>
		private bool bIs6_11_21Series = Machine.is6Series || Machine.is11Series || Machine.is21Series;

		/// <summary>
		/// the flag of input mode
		/// </summary>
		/// <remarks>
		/// 0:ABS
		/// 1:INC
		/// </remarks>
		private int m_InputMode = Cnc.RegistryVar[(int)RegMap.RegisterDef.INPUT_MODE_TOOL];

		/// <summary>
		/// Constructor
		/// </summary>
		public Scr_ToolMill()
			: base()
		{
			// CreateScreen sets the client size before any browser exists; OnResize therefore
			// checks OCB_ToolTable for null.
			CreateScreen();
			PreLoad();

			InitFenuActionDic();
		}

		private void ShowToolWear(object sender, EventArgs e)
		{
			// Wear and tool-set actions both switch to this screen and repaint the current page;
			// only the final location differs.
			RaiseSwitchScreen(this, true);
			UpdateToolMillData(PageNo);
		}

		public override void InitComponent()
		{
			// Guarded so that the control, its handlers and the timer are created and wired only
			// once.
			if (!isLoaded)
			{
				OCB_ToolTable = new Calleno.MMICommon.OBControl.OB_Extension();
				tmr_300ms = new System.Windows.Forms.Timer();

				//OCB_ToolTable
				this.AddBrowserControlIntoScreen(this.OCB_ToolTable);
				this.OCB_ToolTable.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
				this.OCB_ToolTable.HStretch = MMICommon.Tools.ReLayout.HStretch;
				this.OCB_ToolTable.VStretch = MMICommon.Tools.ReLayout.VStretch;
				this.OCB_ToolTable.Location = new System.Drawing.Point(0, 0);
				this.OCB_ToolTable.Size = new System.Drawing.Size(this.Width, this.Height);
				this.OCB_ToolTable.OnFocusChanged += new Calleno.OpenCNC.Forms.OCBrowser.BrowserEventHandler(this.OCB_ToolTable_OnFocusChanged);
				this.OCB_ToolTable.OnRequestEdit += new Calleno.OpenCNC.Forms.OCBrowser.RequestEditEventHandler(this.OCB_ToolTable_OnRequestEdit);
				this.OCB_ToolTable.OnEditorClose += new Calleno.OpenCNC.Forms.OCBrowser.EditorCloseEventHandler(this.OCB_ToolTable_OnEditorClose);
				this.OCB_ToolTable.OnErrorMessage += new Calleno.OpenCNC.Forms.OCBrowser.ErrorMessageEventHandler(this.OCB_ToolTable_OnErrorMessage);
				this.OCB_ToolTable.OnHintChanged += new Calleno.OpenCNC.Forms.OCBrowser.HintChangedEventHandler(this.OCB_ToolTable_OnHintChanged);

				this.OCB_ToolTable.BackColor = System.Drawing.Color.FromArgb(208, 208, 208);
				// Refresh and the timer both stay off until On_Show turns them on, so a hidden
				// screen does no polling.
				this.OCB_ToolTable.RefreshEnabled = false;

				//tmr_300ms
				this.tmr_300ms.Interval = 300;
				this.tmr_300ms.Enabled = false;
				this.tmr_300ms.Tick += new System.EventHandler(this.tmr_300ms_Tick);

				// Loading the XML page here also sets the page geometry for the new MMI layout
				// before any data is shown.
				On_Load(this, null);
			}
		}

		private void CreateScreen()
		{
			this.ClientSize = Calleno.MMICommon.Tools.ReLayout.Size(724, 410);
			ScreenName = "Scr_ToolMill";
		}

		private void InitFenuActionDic()
		{
			// These keys are the action names dispatched by AddAction; ProcessAction handles
			// another set of names through its switch.
			AddAction("DoToolWearMill", new DoActionHandler(ShowToolWear));
			AddAction("ShowMenuToolSetMill", new DoActionHandler(DoShowMenuToolSet));
			AddAction("ShowMenuToolSetWithoutFenuMill", new DoActionHandler(DoShowMenuToolSetWithoutFenu));
			AddAction("ShiftToolWearMill", new DoActionHandler(ShiftToolWear));
		}

		private void ShiftToolWear(object sender, EventArgs e)
		{
			// Moves the screen to its wear position on the right; the x offset differs between the
			// new and old MMI layouts.
			if (Machine.isNewMMI)
			{
				this.Location = MMICommon.Tools.ReLayout.Point(425, 30);
			}
			else
			{
				this.Location = MMICommon.Tools.ReLayout.Point(400, 30);
			}
		}

		protected override void OnResize(EventArgs e)
		{
			// Keeps the browser filling the client rectangle whenever the screen is resized.
			Rectangle rectz = base.GetClientRect();

			if (OCB_ToolTable != null)
				OCB_ToolTable.Size = new Size(rectz.Width, rectz.Height);

			base.OnResize(e);
		}

		/// <summary>
		/// OCBrowser Hint line Change Event processor
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OCB_ToolTable_OnHintChanged(object sender, Calleno.OpenCNC.Forms.OCBrowser.HintChangedEventArgs e)
		{
			// Forwards the browser's current hint line to the host as a hint event.
			RaisePutHint(this, new HintEventArgs(OCB_ToolTable.HintLine));
		}
		/// <summary>
		/// OCBrowser control FocusChanged Event processeor
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OCB_ToolTable_OnFocusChanged(object sender, Calleno.OpenCNC.Forms.OCBrowser.BrowserEventArgs e)
		{
			TMillTool aTool = null;
			string testStr = "";
			string sToolNo = "";
			int ghead = 0;
			int gfoot = 0;
			int rfoot = 0;
			try
			{
				// Records which cell has focus so that OnEditorClose and restores target it. A
				// name such as "TableMill.Inp_LengthWear[5]" yields field "LengthWear" and row 5.
				m_InputFieldName = e.ComponentName;

				testStr = e.ComponentName;
				ghead = testStr.IndexOf("Inp_");
				gfoot = testStr.IndexOf("[");
				rfoot = testStr.IndexOf("]");
				// Takes the text between "Inp_" and "[" as the field name and the text between the
				// brackets as the row.
				m_ToolFieldName = testStr.Substring(ghead + 4, gfoot - (ghead + 4));
				sToolNo = testStr.Substring(gfoot + 1, rfoot - gfoot - 1);
				PageRowNo = Convert.ToInt32(sToolNo);
				ToolCursorNo = PageNo * ToolsPerPage + PageRowNo;
				// A name without the expected markers makes Substring or Convert throw; the empty
				// catch then leaves the earlier fields partly or wholly unchanged.
				aTool = Cnc.ToolTable.Mill[ToolCursorNo];

				// Captures the value of the matching column as the restore value; any other field
				// name leaves m_ToolOldValue unchanged.
				switch (m_ToolFieldName)
				{
					case "ToolGeometry":
						m_ToolOldValue = aTool.RadiusGeometry;
						break;
					case "ToolWear":
						m_ToolOldValue = aTool.RadiusWear;

						break;
					case "LengthGeometry":
						m_ToolOldValue = aTool.LengthGeometry;
						break;
					case "LengthWear":
						m_ToolOldValue = aTool.LengthWear;
						break;
				}
			}
			catch
			{
			}
		}

		private void ChangeInputMode(string prefix)
		{
			switch (prefix)
			{
				case "A":
					Cnc.RegistryVar[(int)RegMap.RegisterDef.INPUT_MODE_TOOL] = 0;
					m_InputMode = 0;
					OCB_ToolTable.ComponentProperty["Lab_InputMode.Caption"] = ResMap.Lookup("MMI::Tool4M::AbsInput");
					break;
				case "I":
					Cnc.RegistryVar[(int)RegMap.RegisterDef.INPUT_MODE_TOOL] = 1;
					m_InputMode = 1;
					OCB_ToolTable.ComponentProperty["Lab_InputMode.Caption"] = ResMap.Lookup("MMI::Tool4M::IncInput");
					break;
			}
		}

		private int m_FloatPoint = 0;
		/// <summary>
		/// Converts an integer input in control units to a display value, and as a side effect sets
		/// m_FloatPoint, which later rounding and hint formatting use. With CtrlPrecision 2, 1234
		/// becomes 1.234 with 3 digits; in inch units it becomes 0.1234 with 4 digits.
		/// </summary>
		private double NormalizeValue(double Value)
		{
			switch (Machine.Param.CtrlPrecision)
			{
                case 1:
					m_FloatPoint = 2;
                    Value /= 100;
                    break;
				case 2:
					m_FloatPoint = 3;
					Value /= 1000;
                    break;
				case 3:
					m_FloatPoint = 4;
					Value /= 10000;
                    break;
			}

			// Inch units get one extra decimal digit, so the value is divided by a further 10.
			if (!Machine.State.isSI_Unit)
			{
				m_FloatPoint++;
				Value /= 10;
			}

			return Value;
		}
		
		private void DoShowMenuToolSet(object sender, System.EventArgs e)
		{
			DoShowMenuToolSetWithoutFenu(sender, e);

            // Beyond showing the table, this swaps the function-key menu; the menu type depends on
            // the new MMI and lathe flags.
            if (Machine.isNewMMI && Machine.isLathe)
				CustomApi.ChangeFenuDependOnType("Offset", 1);
			else
				CustomApi.ChangeFenuDependOnType("MenuToolSet", 1);
		}

		private void DoShowMenuToolSetWithoutFenu(object sender, System.EventArgs e)
		{
			RaiseSwitchScreen(this, true);
			UpdateToolMillData(PageNo);
			// The tool-set view sits at the left edge, unlike the wear view placed by
			// ShiftToolWear.
			this.Location = MMICommon.Tools.ReLayout.Point(0, 30);
		}

		/// <summary>
		/// Check the input format depending on the type of input specified before.
		/// </summary>
		/// <param name="inpType">input format type</param>
		/// <param name="rootPart">the number section</param>
		/// <returns>
		/// true if format stand for the input type
		/// false if not
		/// </returns>
		private bool CheckInpFormatValid(InpFormat inpType,string rootPart)
		{
			// Mode-prefixed input may be the prefix alone or prefix plus a number; an axis prefix
			// must stand alone ("Z" is valid, "Z10" is not).
			switch(inpType)
			{
				case InpFormat.nonPrefix:
					return Utility.isNumber(rootPart);
				case InpFormat.prefix_axis:
					return (rootPart.Length != 0)? false:true;
				case InpFormat.prefix_mode:
					return (rootPart.Length == 0 || Utility.isNumber(rootPart))? true:false;
				default:
					return false;
			}
		}

		/// <summary>
		/// Splits the input line into a mode prefix (A or I), an axis prefix (Z only) and the
		/// remaining text. "I0.05" gives mode "I" with root "0.05"; "Z" gives axis "Z" when that
		/// axis is enabled, visible and linear; "12.5" gives root "12.5".
		/// </summary>
		private InpFormat AnalysisInput(out string prefix_Mode,out string prefix_axis,out string rootPart)
		{
			//init input variable
			prefix_Mode = "";
			prefix_axis = "";
			rootPart = "";

			// Empty input returns nonPrefix with all three outputs empty.
			if(m_InputLineValue.Length <= 0)
				return InpFormat.nonPrefix;

			string firstOne = m_InputLineValue.Substring(0,1);
			switch(firstOne)
			{
				case "A":
				case "I":
					prefix_Mode = firstOne;
					rootPart = m_InputLineValue.Substring(1);
					break; 
				case "Z":
					// If Z fails any of these axis checks, no branch sets rootPart, so it stays
					// empty and the result is nonPrefix.
					if(Machine.Axis.isEnable(firstOne) && Machine.Axis.isVisible(firstOne) && Machine.Axis.isLinear(firstOne))
					{
						prefix_axis = firstOne;
						rootPart = m_InputLineValue.Substring(1);
					}
					break;
				default:
					rootPart = m_InputLineValue;
					break;
			}

			if(prefix_Mode.Length != 0)
				return InpFormat.prefix_mode;
			else if(prefix_axis.Length != 0)
				return InpFormat.prefix_axis;

			return InpFormat.nonPrefix;
		}

		private double getNormalizeVal(string inputVal)
		{
			// convert the inp string to double variable
			if(NeedToNormalize(inputVal))
			{
				try
				{
					return NormalizeValue( Convert.ToInt64(inputVal) );
				}
				catch
				{}
			}
			return Convert.ToDouble(inputVal);
		}

		private bool NeedToNormalize(string inputVal)
		{
			// Normalization applies only when the text has no "." and the standard decimal type
			// parameter is set; "1234" is scaled, "1.234" is parsed as written.
			if(inputVal.IndexOf(".") < 0 && Machine.Param.isStdDecType)
				return true;

			return false;
		}

		private enum InpFormat
		{
			prefix_mode = 0,
			prefix_axis = 1,
			nonPrefix = 2
		}

		/// <summary>
		/// OCBrowser error message event processeor
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OCB_ToolTable_OnErrorMessage(object sender, Calleno.OpenCNC.Forms.OCBrowser.ErrorMessageEventArgs e)
		{
			// Marks every browser error message as handled, so none of them reaches the user from
			// this screen.
			e.bHandled = true;
		}

		/// <summary>
		/// OCBrowser request edit event processeor
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OCB_ToolTable_OnRequestEdit(object sender, Calleno.OpenCNC.Forms.OCBrowser.RequestEditEventArgs e)
		{
			// The host is asked to deliver the input line first; when the EditToolSet
			// authorization check fails, the edit request is marked handled.
			RaiseReadInputLine(this, this);

			if (!AuthoManager.CheckActionValid("EditToolSet"))
				e.bHandled = true;
		}
		
		/// <summary>
		/// OCBrowser control EdiotorClose Event processeor
		/// If the value of current focus item changed, it will :
		/// 1) check the kind of input format are valid or not.
		/// 2) change the input mode if necessary
		/// 3) calculate the normalize value and update the OCBrowser.
		/// 4) use m_InputMode to decide input is ABS or INC.
		/// 5) Validate the input value is valid
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OCB_ToolTable_OnEditorClose(object sender, Calleno.OpenCNC.Forms.OCBrowser.EditorCloseEventArgs e)
		{
			// the tool class for saveing current value
			TMillTool aTool = null;
			// temporary tool value
			double toolValue = 0;
			// what is remainder (for judging does remainder exist or not)
			bool remainderExist = false;
			// the remainder of current tool value
			double remainder = 0;
			// the maximum tool value
			double toolMaxValue = 0;

			#region Precheck the input valid or invalid
			// the prefix of the input
			string prefix_Mode;
			string prefix_axis;
			string rootPart;
			// Parsing and the format check come first, so malformed text is rejected before any
			// tool data is read.
			InpFormat inpType = AnalysisInput(out prefix_Mode,out prefix_axis,out rootPart);

			if(!CheckInpFormatValid(inpType,rootPart))
			{
				// set as the old value if the input is invalid
				OCB_ToolTable.ComponentProperty[m_InputFieldName + ".Value"] = m_ToolOldValue.ToString();

				// An empty root, such as a lone invalid prefix, restores the cell silently; a
				// message appears only when non-numeric text was typed.
				if(rootPart.Length != 0)
					ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrNumberOnly"));

				return;
			}

			if(prefix_Mode.Length != 0)
			{
				ChangeInputMode(prefix_Mode);
				// A bare "A" or "I" only switches the mode and restores the old value, without
				// writing to the tool.
				if(rootPart.Length == 0)//same as the old value if the only mode chaged
				{
					OCB_ToolTable.ComponentProperty[m_InputFieldName + ".Value"] = m_ToolOldValue.ToString();
					return;
				}
			}
			#endregion

			// load the tool value to current instance
			aTool = Cnc.ToolTable.Mill[ToolCursorNo];

			// if the Axis input found
			if(prefix_axis.Length != 0)
			{
				// we only allow "Z" to set the Z tool length to the relative position
				if(prefix_axis == "Z")
				{
					// Reads the Z relative position as an integer scaled by 10 to the power of the
					// position precision; a raw 123450 at precision 3 gives 123.45.
					toolValue = Convert.ToDouble( Cnc.State[(int)State.StateDef.Int_Z_Rel_Pos] )/Math.Pow(10, Cnc.State[(int)State.StateDef.POSITION_PRIVISION]);
				}

				// back to old values for items not "LengthGeometry"
				if(m_ToolFieldName != "LengthGeometry")
					OCB_ToolTable.ComponentProperty[m_InputFieldName + ".Value"] = m_ToolOldValue.ToString();

				// Redirects the active cell to this row's length-geometry input, so the focus
				// change and the later writes target that cell.
				m_InputFieldName = "TableMill.Inp_LengthGeometry[" + PageRowNo.ToString() + "]";
			}
			else// calculate the value input as normal case
			{
				// Rounded to the digit count left by the most recent NormalizeValue call, whether
				// from getNormalizeVal or an earlier page update.
				toolValue = Math.Round(getNormalizeVal(rootPart), m_FloatPoint);
			}
			
			#region Set the old value to current focus OCBrowser
            OCB_ToolTable.SetFocusTo(m_InputFieldName);
			#endregion Old
			
			#region precheck for cycle start
			// During cycle start or feed hold, only wear columns may change; geometry edits are
			// refused and restored.
			if (Machine.Status.isCycleStartOrFeedHold)
				remainderExist = true;
			if (remainderExist)
			{
				if (m_ToolFieldName == "ToolGeometry" || m_ToolFieldName == "LengthGeometry")
				{
					ShowMessageBox.Show(ResMap.Lookup("MMI::Common::OpInhibit"));
					OCB_ToolTable.ComponentProperty[m_InputFieldName + ".Value"] = m_ToolOldValue.ToString();
					return;
				}
			}
			#endregion

			#region judge the remainder for Wear value
			// For wear, the amount checked is the change: in ABS the gap between the new and
			// current wear, in INC the increment itself. Current radius wear 0.010 and ABS input
			// 0.030 give 0.020.
			if (m_InputMode == 0)//ABS
			{
				if (m_ToolFieldName == "ToolWear")
					remainder = Math.Abs(aTool.RadiusWear - toolValue);
				else if (m_ToolFieldName == "LengthWear")
					remainder = Math.Abs(aTool.LengthWear - toolValue);
			}
			else if (m_InputMode == 1)//INC
			{
				remainder = Math.Abs(toolValue);
			}
			// NormalizeValue also resets m_FloatPoint here, which the final rounding uses.
			toolMaxValue = NormalizeValue(Machine.Param.WearCompMax);//Value for WearCompLmt Maximum value
			if (remainder > toolMaxValue)
			{
				// The wear limit is checked only for wear columns; geometry columns pass through
				// to the range check below.
				if (m_ToolFieldName == "ToolWear" || m_ToolFieldName == "LengthWear")
				{
					ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
					OCB_ToolTable.ComponentProperty[m_InputFieldName + ".Value"] = m_ToolOldValue.ToString();
					return;
				}
			}
			#endregion

			#region update the inputValue by input mode and calulate the valid toolValue
			// ABS replaces the column value. For length geometry set from Z, length wear is also
			// cleared and the wear cell is updated.
			if (m_InputMode == 0)//ABS
			{
				switch (m_ToolFieldName)
				{
					case "ToolGeometry":
						{
							aTool.RadiusGeometry = toolValue;
							break;
						}
					case "ToolWear":
						{
							aTool.RadiusWear = toolValue;
							break;
						}
					case "LengthGeometry":
						{
							aTool.LengthGeometry = toolValue;
							if (prefix_axis == "Z")
							{
								aTool.LengthWear = 0;
								OCB_ToolTable.ComponentProperty["TableMill.Inp_LengthWear[" + PageRowNo.ToString() + "].Value"] = aTool.LengthWear.ToString();
							}
							break;
						}
					case "LengthWear":
						{
							aTool.LengthWear = toolValue;
							break;
						}
				}
			}
			else if (m_InputMode == 1)//INC
			{
				// INC adds to the current value and then puts the new total in toolValue, so the
				// range check tests the result and not the increment.
				switch (m_ToolFieldName)
				{
					case "ToolGeometry":
						{
							aTool.RadiusGeometry += toolValue;
							toolValue = aTool.RadiusGeometry;
							break;
						}
					case "ToolWear":
						{
							aTool.RadiusWear += toolValue;
							toolValue = aTool.RadiusWear;
							break;
						}
					case "LengthGeometry":
						{
							// A Z-axis input is absolute even in INC mode: it replaces the
							// geometry and clears length wear.
							if (prefix_axis == "Z")
							{
								aTool.LengthGeometry = toolValue;
								aTool.LengthWear = 0;
								OCB_ToolTable.ComponentProperty["TableMill.Inp_LengthWear[" + PageRowNo.ToString() + "].Value"] = aTool.LengthWear.ToString();
							}
							else
								aTool.LengthGeometry += toolValue;
							toolValue = aTool.LengthGeometry;
							break;
						}
					case "LengthWear":
						{
							aTool.LengthWear += toolValue;
							toolValue = aTool.LengthWear;
							break;
						}
				}
			}
			#endregion

			#region Validate the input value
			//Check input data is valid or not
			if(Machine.State.isSI_Unit)
			{
				if(toolValue > Machine.Limit.InputMaxValue || toolValue < Machine.Limit.InputMinValue)
				{
					OCB_ToolTable.ComponentProperty[m_InputFieldName + ".Value"] = m_ToolOldValue.ToString();
					ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
					return;
				}
			}
			else
			{
				if(toolValue > Machine.Limit.InputInchMaxValue || toolValue < Machine.Limit.InputInchMinValue)
				{
					OCB_ToolTable.ComponentProperty[m_InputFieldName + ".Value"] = m_ToolOldValue.ToString();
					ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
					return;
				}
			}
			#endregion

			toolValue = Math.Round(toolValue, m_FloatPoint);

			// The accepted value becomes the restore point, so a later rejected edit in the same
			// cell falls back to it.
			m_ToolOldValue = toolValue;
			OCB_ToolTable.ComponentProperty[m_InputFieldName + ".Value"] = toolValue.ToString();

			#region assign the value and update the tool data.
			// Writes the tool back with a flag chosen by column, so one compensation item is sent
			// per edit.
			switch (m_ToolFieldName)
			{
				case "ToolGeometry":
					Cnc.ToolTable.Mill.PutMillTool(aTool, ToolCursorNo, Cnc.ToolCompenstation.TOOL_COMP_GEOMETRY);
					break;
				case "ToolWear":
					Cnc.ToolTable.Mill.PutMillTool(aTool, ToolCursorNo, Cnc.ToolCompenstation.TOOL_COMP_TOOL_WEAR);
					break;
				case "LengthGeometry":
					Cnc.ToolTable.Mill.PutMillTool(aTool, ToolCursorNo, Cnc.ToolCompenstation.TOOL_COMP_TOOL_LENGTH);
					break;
				case "LengthWear":
					Cnc.ToolTable.Mill.PutMillTool(aTool, ToolCursorNo, Cnc.ToolCompenstation.TOOL_COMP_LENGTH_WEAR); 
					break;
			}
			#endregion
		}

		/// <summary>
		/// Update tool data.
		/// </summary>
		/// <param name="PageNo"></param>
		private void UpdateToolMillData(int PageNo)
		{
			// Any failure while filling the page is shown in a message box instead of being raised
			// to the caller.
			try
			{
				int iDisplayNo = 0;
				int iToolNo = 0;
				// This call sets m_FloatPoint, which formats the hint labels below.
				double toolMaxValue = NormalizeValue(Machine.Param.WearCompMax);//Value for WearCompLmt Maximum value

				TMillTool aTool = null;

				// Rows run 1 to ToolsPerPage, and tool number is PageNo * ToolsPerPage + row; page
				// 0 with 12 per page shows tools 1 to 12.
				for (iDisplayNo = 1; iDisplayNo <= ToolsPerPage; iDisplayNo++)
				{
					iToolNo = PageNo * ToolsPerPage + iDisplayNo;
					OCB_ToolTable.ComponentProperty["TableMill.lbl_ToolNo[" + (iDisplayNo ).ToString() + "].Caption"] = (iToolNo).ToString();
					aTool = Cnc.ToolTable.Mill[iToolNo];
					OCB_ToolTable.ComponentValue["TableMill.Inp_ToolGeometry[" + (iDisplayNo ).ToString() + "]"] = aTool.RadiusGeometry;
					OCB_ToolTable.ComponentValue["TableMill.Inp_ToolWear[" + (iDisplayNo ).ToString() + "]"] = aTool.RadiusWear;
					// Wear cells get a hint that shows the allowed INC range from the normalized
					// wear limit.
					OCB_ToolTable.ComponentProperty["TableMill.Inp_ToolWear[" + (iDisplayNo ).ToString() + "].HintLabel"] = "INC:+/-" + toolMaxValue.ToString("F" + m_FloatPoint.ToString());
					OCB_ToolTable.ComponentValue["TableMill.Inp_LengthGeometry[" + (iDisplayNo ).ToString() + "]"] = aTool.LengthGeometry;
					OCB_ToolTable.ComponentValue["TableMill.Inp_LengthWear[" + (iDisplayNo ).ToString() + "]"] = aTool.LengthWear;
					OCB_ToolTable.ComponentProperty["TableMill.Inp_LengthWear[" + (iDisplayNo ).ToString() + "].HintLabel"] = "INC:+/-" + toolMaxValue.ToString("F" + m_FloatPoint.ToString());
				}
			}
			catch (Exception ex)
			{
				ShowMessageBox.Show(ex.Message);
			}
		}

		#region base class override

		/// <summary>
		/// Set the OCBrowser active when the screen is activated.
		/// </summary>
		public override void SetChildFocus()
		{
			OCB_ToolTable.Focus();
		}
		/// <summary>
		/// Save the value user inputed, and compare input inhibit signal and machine status.
		/// </summary>
		/// <param name="Value"></param>
		public override void ReadInputLine(string Value)
		{
			// During cycle start or feed hold only wear cells accept text; for any other cell a
			// warning is shown and the earlier input line is kept.
			if (Machine.Status.isCycleStartOrFeedHold)
			{
				if (m_ToolFieldName == "ToolWear" || m_ToolFieldName == "LengthWear")
				{
					m_InputLineValue = Value;
					return;
				}
				ShowMessageBox.Show(ResMap.Lookup("MMI::Tool4M::SetToolLengthInthibit"), ResMap.Lookup("MMI::Tool4M::Title"));
				return;
			}
			m_InputLineValue = Value;
		}

		public override void ProcessAction(object sender, ActionEventArgs e)
		{
			int iRow;
			TMillTool aTool = null;

			switch (e.Action)
			{
				case "DoClearXRelPos":
					// Indexes 0, 1 and 2 are cleared for X, Y and Z in that order.
					Cnc.State.RelativePosition[0] = 0;
					break;
				case "DoClearYRelPos":
					Cnc.State.RelativePosition[1] = 0;
					break;
				case "DoClearZRelPos":
					Cnc.State.RelativePosition[2] = 0;
					break;
				case "DoAutoToolLenSet":
					if (ShowMessageBox.Show(ResMap.Lookup("MMI::Tool4M::MachTeach"),
							ResMap.Lookup("MMI::Tool4M::Title"),
							MMI_MessageBox.InputButton.YesNo,
							MMI_MessageBox.ButtonDefault.Button1) == System.Windows.Forms.DialogResult.Yes)
					{
						// Uses the machine Z position, and assigns through the table indexer
						// instead of PutMillTool, then repaints the page.
						aTool = Cnc.ToolTable.Mill[PageNo * ToolsPerPage + PageRowNo];
						aTool.LengthGeometry = Cnc.State[(int)State.StateDef.Z_Position] / Math.Pow(10, Cnc.State[(int)State.StateDef.POSITION_PRIVISION]);
						Cnc.ToolTable.Mill[PageNo * ToolsPerPage + PageRowNo] = aTool;
						UpdateToolMillData(PageNo);
					}
					OCB_ToolTable.Focus();
					break;
				case "DoClearToolPage":
					if (ShowMessageBox.Show(ResMap.Lookup("MMI::Tool4M::ClrPage"), ResMap.Lookup("MMI::Tool4M::Title"), MMI_MessageBox.InputButton.YesNo, MMI_MessageBox.ButtonDefault.Button1) == System.Windows.Forms.DialogResult.Yes)
					{
						// Clears every tool on the current page after confirmation; page 2 with 12
						// per page clears tools 25 to 36.
						for (iRow = PageNo * ToolsPerPage + 1; iRow <= PageNo * ToolsPerPage + ToolsPerPage; iRow++)
						{
							#region clear the selected page
							aTool = Cnc.ToolTable.Mill[iRow];
							aTool.LengthGeometry = 0;
							aTool.LengthWear = 0;
							aTool.RadiusGeometry = 0;
							aTool.RadiusWear = 0;
							Cnc.ToolTable.Mill[iRow] = aTool;
							#endregion
						}
						UpdateToolMillData(PageNo);
					}
					OCB_ToolTable.Focus();
					break;
				case "ShowMenuToolSetMill":
					DoShow(this);
					// Both show actions display the screen, move the browser to the origin on 6,
					// 11 and 21 series, and repaint the page.
					if (bIs6_11_21Series)
						OCB_ToolTable.Location = MMICommon.Tools.ReLayout.Point(0, 0);
					UpdateToolMillData(PageNo);
					break;
				case "DoToolWear":
					DoShow(this);
					if (bIs6_11_21Series)
						OCB_ToolTable.Location = MMICommon.Tools.ReLayout.Point(0, 0);
					UpdateToolMillData(PageNo);
					break;
				case "DoSetToolMachCoord":
				case "DoSetToolRelCoord":
					if (Machine.Status.isCycleStartOrFeedHold)
					{
						ShowMessageBox.Show(ResMap.Lookup("MMI::Tool4M::SetToolLengthInthibit"), ResMap.Lookup("MMI::Tool4M::Title"));
						break;
					}
					// The confirmation text key is built from the action name, so each of the two
					// actions shows its own prompt.
					if (ShowMessageBox.Show(ResMap.Lookup("MMI::Tool4M::" + e.Action), ResMap.Lookup("MMI::Tool4M::Title"),
						MMI_MessageBox.InputButton.OKCancel) == DialogResult.OK)
					{
						double Value = 0;
						// Machine coordinate takes Z_Position, relative coordinate takes
						// Int_Z_Rel_Pos; both are scaled by the position precision.
						if (e.Action == "DoSetToolMachCoord")
						{
							Value = Convert.ToDouble(Cnc.State[(int)State.StateDef.Z_Position]) / Math.Pow(10, Cnc.State[(int)State.StateDef.POSITION_PRIVISION]);
						}
						else
						{
							Value = Convert.ToDouble(Cnc.State[(int)State.StateDef.Int_Z_Rel_Pos]) / Math.Pow(10, Cnc.State[(int)State.StateDef.POSITION_PRIVISION]);
						}
						aTool = Cnc.ToolTable.Mill[ToolCursorNo];
						aTool.LengthGeometry = Value;
						aTool.LengthWear = 0;
						// Length wear is zeroed and sent with the length flag; the row's two
						// length cells are then updated and focus returns to geometry.
						Cnc.ToolTable.Mill.PutMillTool(aTool, ToolCursorNo, Cnc.ToolCompenstation.TOOL_COMP_TOOL_LENGTH);
						OCB_ToolTable.ComponentValue["TableMill.Inp_LengthGeometry[" + PageRowNo.ToString() + "]"] = aTool.LengthGeometry;
						OCB_ToolTable.ComponentValue["TableMill.Inp_LengthWear[" + PageRowNo.ToString() + "]"] = aTool.LengthWear;
						OCB_ToolTable.SetFocusTo("TableMill.Inp_LengthGeometry[" + PageRowNo + "]");
					}
					break;
			}
		}

		public override void ScreenKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				// Page Down wraps after the last page, from 7 back to 0 with 8 pages; the focused
				// row is kept and ToolCursorNo is recomputed.
				case Keys.Next:
					PageNo++;
					if (PageNo >= MaxPageCount)
						PageNo = 0;
					ToolCursorNo = PageNo * ToolsPerPage + PageRowNo;
					UpdateToolMillData(PageNo);
					break;
				// Page Up wraps from page 0 to the last page.
				case Keys.Prior:
					PageNo--;
					if (PageNo < 0)
						PageNo = MaxPageCount - 1;
					ToolCursorNo = PageNo * ToolsPerPage + PageRowNo;
					UpdateToolMillData(PageNo);
					break;
				case Keys.F9:
					RaiseShowHelp(this, new CncHelpEventArgs("HelpMillTool.htm", ""));
					break;
			}
		}

		public override void On_Load(object sender, EventArgs e)
		{
			// The table layout comes from this XML page; data is filled in later by
			// UpdateToolMillData.
			OCB_ToolTable.LoadPage_OB_Extension(Calleno.MMICommon.Paths.Res.RePath(@"\Common\AppData\ToolMill.xml"), true);
			PageNo = 0;
			if (Machine.isNewMMI)
			{
				// The new MMI shows 8 tools on each of 12 pages; the default is 12 on each of 8.
				// Both layouts cover 96 tools.
				ToolsPerPage = 8;
				MaxPageCount = 12;
			}
			OnResize(e);
		}

		/// <summary>
		/// Show OCBrowser ToolSet and start OCBrowser refresh timer
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public override void On_Show(object sender, ActionEventArgs e)
		{
			this.OCB_ToolTable.BringToFront();
			this.OCB_ToolTable.Focus();
			// Turns on the timer, coordinate updates and browser refresh together; On_Hide turns
			// them off together.
			this.tmr_300ms.Enabled = true;
			this.OCB_ToolTable.UpdateCoordData(true);
			this.OCB_ToolTable.RefreshEnabled = true;
		}
		/// <summary>
		/// Disable OCBrowser refresh timer and clear the hint when On_Hide event raised
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public override void On_Hide(object sender, ActionEventArgs e)
		{
			this.tmr_300ms.Enabled = false;
			// The hint is cleared so a hidden screen leaves no stale hint behind.
			RaisePutHint(this, new HintEventArgs(""));
			this.OCB_ToolTable.UpdateCoordData(false);
			OCB_ToolTable.RefreshEnabled = false;
		}

		#endregion

		/// <summary>
		/// OCBrowser Xml data 300ms refresh handler
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void tmr_300ms_Tick(object sender, EventArgs e)
		{
			// The tick repaints the page only during cycle start, when the values shown on the
			// page can change.
			if (Machine.Status.isCycleStart)
			{
				UpdateToolMillData(PageNo);
			}
		}
	}
}

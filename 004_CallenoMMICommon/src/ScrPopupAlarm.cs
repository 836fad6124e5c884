/*
 * Popup screen that lists the CNC's pending alarms and opens help for the selected one. The
 * constructor subscribes to the CNC alarm-changed event. On each change with alarms pending, the
 * handler clears bit 0 of R606 and switches the function menu to the message box. It then either
 * refills the list, if the screen is visible, or asks the host to show this screen. The list is
 * filled in reverse order of Cnc.Alarm.GetPending(), so key handling converts the list index back
 * to an array index. While shown, the screen locks with the PopupAlarm priority set in
 * CreateScreen.
 */
#region using
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;
#endregion
namespace Calleno.MMICommon
{
	public class ScrPopupAlarm : ScreenBase
	{
		private ListBox LstAlarm;

		#region Screen Action
		public override void SetChildFocus()
		{
			this.LstAlarm.Focus();
		}

		/// <summary>
		/// Does nothing when no alarms are pending. F9 or Enter opens help for the selected alarm,
		/// using the first row when nothing is selected.
		/// </summary>
		public override void ScreenKeyDown(object sender, KeyEventArgs e)
		{
			if (Cnc.Alarm.PendingCount <= 0) return;

			if (e.KeyData == Keys.F9 || e.KeyData == Keys.Return)
			{
				TAlarmInfo[] allAlarmInfo = Cnc.Alarm.GetPending();

				if (this.LstAlarm.SelectedIndex < 0)
				{
					// Setting the index raises SelectedIndexChanged, which also runs
					// MouseHandlerProc.
					LstAlarm.SelectedIndex = 0;
				}
				// The list shows the array reversed, so row 0 is the last array element; with 3
				// alarms, row 0 maps to index 2 and row 2 maps to index 0.
				int focInd = allAlarmInfo.Length - LstAlarm.SelectedIndex - 1;
				TAlarmInfo alarmInfo = allAlarmInfo[focInd];

				ScreenBase.CncHelpEventArgs helpData = MMIApi.GetHelpData(alarmInfo);

				RaiseShowHelp(this, new ScreenBase.CncHelpEventArgs(helpData.HelpFile, helpData.HelpSession));
			}
		}

		#endregion

		#region Screen Loading & PLC Message

		public override void On_Load(object sender, System.EventArgs e)
		{
			OnResize(e);
		}

		public override void On_Show(object sender, ActionEventArgs e)
		{
			// Refills the list before focusing it, then asks the host to lock on this screen.
			PutTitleString(ResMap.Lookup("MMI::Alarm::Title"));
			RefreshPendingAlarm();
			this.LstAlarm.Focus();
			RaiseLockScreen(this, null);
		}

		#endregion

		#region Constructor
		public ScrPopupAlarm()
		{
			this.CreateScreen();
			this.PreLoad();

			// Must follow CreateScreen, which hides the close button; touch machines turn it back
			// on here.
			if(Machine.Param.isTouchEnable) this.CloseButtonVisible = true;

			CncEvent.CncAlarmChanged += new System.EventHandler(Cnc_OnAlarmChanged);
		}
		#endregion

		#region Override and delegate
		/// <summary>
		/// Builds the list only once; On_Load then resizes it to the current client rectangle.
		/// </summary>
		public override void InitComponent()
		{
			if (isLoaded) return;

			this.LstAlarm = new System.Windows.Forms.ListBox();
			this.LstAlarm.Location = Tools.ReLayout.Point(0, 0);
			this.LstAlarm.Font = new Font(MMIConfig.DefAppFontType, 12f * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
			this.LstAlarm.Size = Tools.ReLayout.Size(600, 216);
			this.LstAlarm.SelectedIndexChanged += new System.EventHandler(this.LstAlarm_SelectedIndexChanged);
			this.Controls.Add(this.LstAlarm);
			On_Load(this, null);
		}
		#endregion

		private void CreateScreen()
		{
			this.ClientSize = Tools.ReLayout.Size(600, 194);
			ScreenName			= "ScrPopupAlarm";
			LockScreenPriority	= ScreenPriority.PopupAlarm;		//暫時POPUP優先
			CloseButtonVisible	= false;

			//螢幕方法的dictionary
			this.AddAction("ExitMessageBox", new DoActionHandler(ExitMessageBox));		
		}

		/// <summary>
		/// Registered as the "ExitMessageBox" action; it clears hints and returns to the previous
		/// screen.
		/// </summary>
		private void ExitMessageBox(object sender, EventArgs e)
		{
			Cnc.ClearHint();										//Clear Hints while exiting the screen
			RaiseBackPreScreen(this, e);
		}
		protected override void OnResize(EventArgs e)
		{
			Rectangle r = this.GetClientRect();

			if (LstAlarm != null)
			{
				LstAlarm.Location = new Point(r.X, r.Y);
				// The list is made 10 stretched pixels taller than the client area.
				LstAlarm.Size = new Size(r.Width, r.Height + (int)(10 * MMIConfig.ScreenStretch));
			}
			base.OnResize(e);

		}

		public override void ProcessAction(object sender, ActionEventArgs e)
		{
            try
            {
                // An action name missing from the dictionary, or a failing handler, is ignored
                // without any message.
                ActionsDictionary[e.Action].Invoke(sender, e);
            }
            catch (Exception)
            { }
		}

		public override void Btn_Close_Click(object sender, EventArgs e)
		{
			HintEventArgs E = new HintEventArgs("..");
			this.RaiseChangeFenu(sender, E);
		}

		private void Cnc_OnAlarmChanged(object sender, System.EventArgs e)
		{
			if (Cnc.Alarm.PendingCount != 0)
			{
				// Only pending alarms clear bit 0 (MPG shift) of R606, before the menu changes.
				Cnc.PLC.RRegister[606] = (Cnc.PLC.RRegister[606] - (Cnc.PLC.RRegister[606] & 1));

				// The MPG message menu is reset to ".." first, and the message box menu is then
				// entered if it is not already active.
				if (CustomApi.Fbr_FunctionKey.ActiveFenu == "MPGMessage")
					this.RaiseChangeFenu(this, new ScreenBase.HintEventArgs(".."));

				if (Tools.Str.NotEqu(CustomApi.Fbr_FunctionKey.ActiveFenu, "MESSAGEBOX"))
					this.RaiseChangeFenu(this, new ScreenBase.HintEventArgs("MessageBox"));


				if (this.Visible)
				{
					RefreshPendingAlarm();
				}
				else
				{
					// When hidden, the screen asks the host to switch to it; On_Show then fills
					// the list.
					this.RaiseSwitchScreen(this, true);
				}
			}
			else
			{
				// With no alarms left, a visible popup resets the menu to "..".
				if (this.Visible)
					this.RaiseChangeFenu(this, new ScreenBase.HintEventArgs(".."));
			}
		}

		private void RefreshPendingAlarm()
		{
			try
			{
				TAlarmInfo[] alarmArray = Cnc.Alarm.GetPending();
				// The list is cleared first, so a null result leaves it empty.
				this.LstAlarm.Items.Clear();

				if (alarmArray == null)
					return;

				if (Cnc.Alarm.PendingCount > 0)
				{
					for (int cnt = 0; cnt < alarmArray.Length; ++cnt)
					{
						// Inserting at 0 reverses the order: array [A, B, C] is shown as C, B, A.
						this.LstAlarm.Items.Insert(0, MMIApi.AlarmInfo(false, alarmArray[cnt]));
					}
				}
			}
			catch (Exception ex)
			{
				ShowMessageBox.Show("Error: PopupAlarm => RefreshPendingAlarm " + ex.Message);
			}
		}

		private void LstAlarm_SelectedIndexChanged(object sender, EventArgs e)
		{

			if (MouseHandlerProc != null)
				MouseHandlerProc();
		}
	}
}

/*
 * A popup screen for log-in, password reset and password change, all drawn by one OCBrowser page
 * loaded from AuthoPopup.xml. A Show action records the mode in m_ShowType, sets captions, makes
 * that mode's fields visible and enabled, and calls RaiseSwitchScreen. On_Show then sizes the
 * popup for the mode. A Do action reads the fields and calls AuthoManager; on failure it shows the
 * returned message and stays open, and on success it links the function key bar up one level,
 * clears the fields and exits. On_Hide hides and disables the mode's fields and resets m_ShowType
 * to Null. Focus changes and key presses in password fields set MMIApi.bProtectOPLogPostKeydown,
 * and focus changes also set the hint line.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
	public class ScrPopupAutho : ScreenBase
	{
		/// <summary>
		/// The form currently shown. Null means no form is active, and On_Show then leaves size and
		/// refresh untouched.
		/// </summary>
		private enum EShowType
		{
			Null,
			StdLogIn,
			ResetPassword,
			ChangePassword
		};
		
        /// <summary>
        /// The single browser control that hosts every field of all three forms; each mode shows or
        /// hides its own components on it.
        /// </summary>
        private OCBrowser m_ActiveOCB;
		private EShowType m_ShowType; 
		
		/// <summary>
		/// Set in On_Load; the reset form reuses the log-in size.
		/// </summary>
		private Size m_SizeForStdLogIn;
		private Size m_SizeForChangePwd;
		/// <summary>
		/// Registers the action handlers first, then calls PreLoad.
		/// </summary>
		public ScrPopupAutho()
		{
			CreateScreen();
			
			//ReLoad函數由Screen統一調用
			PreLoad();	//立即載入
		}
		#region Screen實現函數
		public override void InitComponent()
		{
			// Guards against building the browser twice when the screen is initialised again.
			if(isLoaded)
				return;
			
			ScreenName = "ScrPopupAutho";
            // The browser uses the same stretch factors as ReLayout so the page scales like the
            // rest of the layout.
            double hStretch = ReLayout.HStretch;
            double vStretch = ReLayout.VStretch;
			//控件初始化
            m_ActiveOCB = new OCBrowser();
			m_ActiveOCB.HStretch = hStretch;
			m_ActiveOCB.VStretch = vStretch;
			m_ActiveOCB.Location = new Point(0, 0);
            // Refreshing stays off until On_Show turns it on for an active mode.
            m_ActiveOCB.RefreshEnabled = false;
			AddBrowserControlIntoScreen(m_ActiveOCB);
			//事件註冊
            m_ActiveOCB.OnFocusChanged += new OCBrowser.BrowserEventHandler(m_ActiveOCB_OnFocusChanged);
			
			//載入即執行的功能
			On_Load(this, null);
		}
		
		
		public override void On_Load(object sender, EventArgs e)
		{
			// Design sizes scaled by ReLayout: 340x190 for log-in and reset, 340x230 for the
			// taller password-change form with its three inputs.
			m_SizeForStdLogIn = ReLayout.Size(340, 190);
			m_SizeForChangePwd = ReLayout.Size(340, 230);
			m_ActiveOCB.LoadPage(Paths.Res.RePath("\\Common\\AppData\\AuthoPopup.xml"), true);
			
		}
		
		public override void On_Show(object sender, ActionEventArgs e)
		{
			if (m_ShowType != EShowType.Null)
			{
				// Only ChangePassword gets the larger size; StdLogIn and ResetPassword both fall
				// to the default branch.
				switch (m_ShowType)
				{
					case EShowType.ChangePassword:
						this.ClientSize = m_SizeForChangePwd;
						break;
				    default:
                        this.ClientSize = m_SizeForStdLogIn;
					   break;
				}
                // The browser takes the outer Size of the form after ClientSize has been set, so
                // the size must be chosen first.
                m_ActiveOCB.Size = this.Size;
                m_ActiveOCB.BringToFront();
                m_ActiveOCB.RefreshEnabled = true;
			}
		}
		
		/// <summary>
		/// Hides and disables only the fields of the mode that was shown, then resets the mode to
		/// Null. A later On_Show without a fresh Show action does nothing.
		/// </summary>
		public override void On_Hide(object sender, ActionEventArgs e)
		{
			switch (m_ShowType)
			{
				case EShowType.StdLogIn:
				case EShowType.ResetPassword:
                    m_ActiveOCB.ComponentProperty["Inp_UserName.Enabled"] = "False";
                    m_ActiveOCB.ComponentProperty["Inp_UserPassword.Enabled"] = "False";
                    m_ActiveOCB.ComponentProperty["Lab_Name.Visible"] = "False";
                    m_ActiveOCB.ComponentProperty["Lab_Password.Visible"] = "False";
                    m_ActiveOCB.ComponentProperty["Inp_UserName.Visible"] = "False";
                    m_ActiveOCB.ComponentProperty["Inp_UserPassword.Visible"] = "False";
					break;
				case EShowType.ChangePassword:
                    m_ActiveOCB.ComponentProperty["Inp_NowPassword.Enabled"] = "False";
                    m_ActiveOCB.ComponentProperty["Inp_NewPassword.Enabled"] = "False";
                    m_ActiveOCB.ComponentProperty["Inp_ConfirmPassword.Enabled"] = "False";
                    m_ActiveOCB.ComponentProperty["Lab_NowPassword.Visible"] = "False";
                    m_ActiveOCB.ComponentProperty["Lab_NewPassword.Visible"] = "False";
                    m_ActiveOCB.ComponentProperty["Lab_ConfirmPassword.Visible"] = "False";
                    m_ActiveOCB.ComponentProperty["Inp_NowPassword.Visible"] = "False";
                    m_ActiveOCB.ComponentProperty["Inp_NewPassword.Visible"] = "False";
                    m_ActiveOCB.ComponentProperty["Inp_ConfirmPassword.Visible"] = "False";
					break;
			}
			m_ShowType = EShowType.Null;
		}
		
		public override void SetChildFocus()
		{
			m_ActiveOCB.SetFocusFirst();
		}
		
		/// <summary>
		/// Only letters A–Z and digits, on the main row or the number pad, typed while a password
		/// field has focus set the flag; other keys and other fields leave it unchanged.
		/// </summary>
		public override void ScreenKeyDown(object sender, KeyEventArgs e)
		{
			if (m_FocusComponent == "Inp_UserPassword" ||
			    m_FocusComponent == "Inp_NowPassword"  ||
			    m_FocusComponent == "Inp_NewPassword"  ||
			    m_FocusComponent == "Inp_ConfirmPassword")
			{
				if ((e.KeyCode >= Keys.A && e.KeyCode <= Keys.Z)
				    || (e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9)
				    || (e.KeyCode >= Keys.NumPad0 && e.KeyCode <= Keys.NumPad9))
				{
					MMIApi.bProtectOPLogPostKeydown = true;
				}
			}
		}
		#endregion
		#region ScrMenu的Action宣告
		
		/// <summary>
		/// Maps action names to handlers through AddAction.
		/// </summary>
		private void CreateScreen()
		{
			AddAction("ShowLogIn",ShowLogIn);
			AddAction("DoLogIn",DoLogIn);
			AddAction("DoExitLogIn",DoExitLogIn);
			AddAction("DoLogOut",DoLogOut);
			AddAction("ShowForgetPassword",ShowForgetPassword);
			AddAction("ShowResetPassword",ShowResetPassword);
			AddAction("DoResetPassword",DoResetPassword);
			AddAction("DoExitResetPassword",DoExitResetPassword);
			AddAction("ShowChangePassword",ShowChangePassword);
			AddAction("DoChangePassword",DoChangePassword);
			AddAction("DoExitChangePassword",DoExitChangePassword);
		}
		
		//登入
		private void ShowLogIn(object sender, EventArgs e)
		{
			// The mode is set before the fields are touched, so On_Show, On_Hide and the focus
			// handler all see the log-in form.
			m_ShowType = EShowType.StdLogIn;
			
            m_ActiveOCB.ComponentProperty["Lab_Title.Caption"] = ResMap.Lookup("Autho::TitleLogIn");
            m_ActiveOCB.ComponentProperty["Lab_Prompt.Caption"] = ResMap.Lookup("Autho::PromptInputNamePwd");
            // Lab_Password is shared with the reset form, which gives it a different caption, so
            // the caption is set again each time.
            m_ActiveOCB.ComponentProperty["Lab_Password.Caption"] = ResMap.Lookup("Autho::Lab_Password");
			
			m_ActiveOCB.ComponentProperty["Lab_Name.Visible"] = "True";
			m_ActiveOCB.ComponentProperty["Lab_Password.Visible"] = "True";
            m_ActiveOCB.ComponentProperty["Inp_UserName.Visible"] = "True";
            m_ActiveOCB.ComponentProperty["Inp_UserPassword.Visible"] = "True";
            m_ActiveOCB.ComponentProperty["Inp_UserName.Enabled"] = "True";
            m_ActiveOCB.ComponentProperty["Inp_UserPassword.Enabled"] = "True";			
			RaiseSwitchScreen(this, true);
		}
		
		private void DoLogIn(object sender, EventArgs e)
		{
			string strMessage = "";
			bool blnLogIn;
			string strUserName;
			string strUserPassword;
            // Reads ComponentValue here, while the focus handler reads the "Value" property of the
            // same field.
            strUserName = m_ActiveOCB.ComponentValue["Inp_UserName"].ToString(); ;
            strUserPassword = m_ActiveOCB.ComponentValue["Inp_UserPassword"].ToString();
			
			// On failure AuthoManager fills strMessage; it is shown as is and the entered values
			// stay in the fields.
			blnLogIn = AuthoManager.LogIn(strUserName, strUserPassword, ref strMessage);
			
			if (!blnLogIn)
			{
                ShowMessageBox.Show(strMessage, Calleno.OpenCNC.ResMap.Lookup("Autho::Error"));
				return;
			}
			
			//成功登入以後退回上一層
            CustomApi.Fbr_FunctionKey.LinkTo("..");
            DoExitLogIn(sender, e);
		}
		
		private void DoExitLogIn(object sender, EventArgs e)
		{

            // The value is cleared while EmptyVal is "accept", and EmptyVal is then set back to
            // "ignor"; these three writes must stay in this order for each field.
            m_ActiveOCB.ComponentProperty["Inp_UserName.EmptyVal"] = "accept";
            m_ActiveOCB.ComponentProperty["Inp_UserName.Value"] = "";
            m_ActiveOCB.ComponentProperty["Inp_UserName.EmptyVal"] = "ignor";
			
            m_ActiveOCB.ComponentProperty["Inp_UserPassword.EmptyVal"] = "accept";
            m_ActiveOCB.ComponentProperty["Inp_UserPassword.Value"] = "";
            m_ActiveOCB.ComponentProperty["Inp_UserPassword.EmptyVal"] = "ignor";			
			
			RaiseExitScreenEvent(this);
		}
		
		private void DoLogOut(object sender, EventArgs e)
		{
			// Only calls AuthoManager; the screen is neither shown nor exited.
			AuthoManager.LogOut();
		}
		
		//忘記密碼
		private void ShowForgetPassword(object sender, EventArgs e)
		{
            // A plain notice with an OK button; it sets no mode and changes no field.
            ShowMessageBox.Show(Calleno.OpenCNC.ResMap.Lookup("Autho::ForgetPassword"), 
                Calleno.OpenCNC.ResMap.Lookup("Autho::TitleForgetPassword"),
				MMI_MessageBox.InputButton.OK);
		}
		
		//重設密碼
		private void ShowResetPassword(object sender, EventArgs e)
		{
			// The reset form reuses Inp_UserName and Inp_UserPassword. The password field holds
			// the value passed to AuthoManager as secNo.
			m_ShowType = EShowType.ResetPassword;

            m_ActiveOCB.ComponentProperty["Lab_Title.Caption"] = ResMap.Lookup("Autho::TitleResetPassword");
            m_ActiveOCB.ComponentProperty["Lab_Prompt.Caption"] = ResMap.Lookup("Autho::PromptResetPwd");
            m_ActiveOCB.ComponentProperty["Lab_Password.Caption"] = ResMap.Lookup("Autho::Lab_ResetPassword");
			
			m_ActiveOCB.ComponentProperty["Lab_Name.Visible"] = "True";
			m_ActiveOCB.ComponentProperty["Lab_Password.Visible"] = "True";
            m_ActiveOCB.ComponentProperty["Inp_UserName.Visible"] = "True";
            m_ActiveOCB.ComponentProperty["Inp_UserPassword.Visible"] = "True";
            m_ActiveOCB.ComponentProperty["Inp_UserName.Enabled"] = "True";
            m_ActiveOCB.ComponentProperty["Inp_UserPassword.Enabled"] = "True";
			
			RaiseSwitchScreen(this, true);
		}
		
		private void DoResetPassword(object sender, EventArgs e)
		{
			string strMessage = "";
			bool blnReset;
			string userName, secNo;
            userName = m_ActiveOCB.ComponentValue["Inp_UserName"].ToString();
            secNo = m_ActiveOCB.ComponentValue["Inp_UserPassword"].ToString();
			
			// As in DoLogIn, a failure keeps the form open with its values; a success shows a
			// confirmation before leaving.
			blnReset = AuthoManager.ResetPassword(userName, secNo, ref strMessage);
			
			if (!blnReset)
			{
                ShowMessageBox.Show(strMessage, Calleno.OpenCNC.ResMap.Lookup("Autho::Error"));
				return;
			}
			
            ShowMessageBox.Show(Calleno.OpenCNC.ResMap.Lookup("Autho::ResetPasswordSuccess"), Calleno.OpenCNC.ResMap.Lookup("Autho::Success"));
            CustomApi.Fbr_FunctionKey.LinkTo("..");
            DoExitResetPassword(sender, e);
		}
		
		private void DoExitResetPassword(object sender, EventArgs e)
		{
			m_ActiveOCB.ComponentProperty["Inp_UserName.EmptyVal"] = "accept";
            m_ActiveOCB.ComponentProperty["Inp_UserName.Value"] = "";
            m_ActiveOCB.ComponentProperty["Inp_UserName.EmptyVal"] = "ignor";
            m_ActiveOCB.ComponentProperty["Inp_UserPassword.EmptyVal"] = "accept";
            m_ActiveOCB.ComponentProperty["Inp_UserPassword.Value"] = "";
            m_ActiveOCB.ComponentProperty["Inp_UserPassword.EmptyVal"] = "ignor";
			RaiseExitScreenEvent(this);
		}
		//改密碼
		private void ShowChangePassword(object sender, EventArgs e)
		{
			// Uses the three change-password fields only; the user name field is not shown in this
			// mode.
			m_ShowType = EShowType.ChangePassword;

            m_ActiveOCB.ComponentProperty["Lab_Title.Caption"] = ResMap.Lookup("Autho::TitleChangePassword");
            m_ActiveOCB.ComponentProperty["Lab_Prompt.Caption"] = ResMap.Lookup("Autho::PromptChangePwd"); ;
			
			m_ActiveOCB.ComponentProperty["Lab_NowPassword.Visible"] = "True";
			m_ActiveOCB.ComponentProperty["Lab_NewPassword.Visible"] = "True";
			m_ActiveOCB.ComponentProperty["Lab_ConfirmPassword.Visible"] = "True";
            m_ActiveOCB.ComponentProperty["Inp_NowPassword.Visible"] = "True";
            m_ActiveOCB.ComponentProperty["Inp_NewPassword.Visible"] = "True";
            m_ActiveOCB.ComponentProperty["Inp_ConfirmPassword.Visible"] = "True";
			
			m_ActiveOCB.ComponentProperty["Inp_NowPassword.Enabled"] = "True";
            m_ActiveOCB.ComponentProperty["Inp_NewPassword.Enabled"] = "True";
            m_ActiveOCB.ComponentProperty["Inp_ConfirmPassword.Enabled"] = "True";
			RaiseSwitchScreen(this, true);
		}
		
		private void DoChangePassword(object sender, EventArgs e)
		{
			string strMessage = "";
			bool blnChangePwd; //改變密碼成功改為true
			string nowPwd, newPwd, cofmPwd;
            nowPwd = m_ActiveOCB.ComponentValue["Inp_NowPassword"].ToString();
            newPwd = m_ActiveOCB.ComponentValue["Inp_NewPassword"].ToString();
            cofmPwd = m_ActiveOCB.ComponentValue["Inp_ConfirmPassword"].ToString();
			
			// The screen does no checks of its own; all three strings go to
			// AuthoManager.ChangePassword, which decides whether the change succeeds and fills
			// strMessage otherwise.
			blnChangePwd = AuthoManager.ChangePassword(nowPwd, newPwd, cofmPwd, ref strMessage);
			
			if(!blnChangePwd)
			{
                ShowMessageBox.Show(strMessage, Calleno.OpenCNC.ResMap.Lookup("Autho::Error"));
				return;
			}

            ShowMessageBox.Show(Calleno.OpenCNC.ResMap.Lookup("Autho::ChangePasswordSuccess"), Calleno.OpenCNC.ResMap.Lookup("Autho::Success"));
            CustomApi.Fbr_FunctionKey.LinkTo("..");
            DoExitChangePassword(sender, e);
		}
		
		private void DoExitChangePassword(object sender, EventArgs e)
		{
            // Clears each field with the same accept, clear, "ignor" order used on the log-in
            // fields.
            m_ActiveOCB.ComponentProperty["Inp_NowPassword.EmptyVal"] = "accept";
            m_ActiveOCB.ComponentProperty["Inp_NowPassword.Value"] = "";
            m_ActiveOCB.ComponentProperty["Inp_NowPassword.EmptyVal"] = "ignor";
			
            m_ActiveOCB.ComponentProperty["Inp_NewPassword.EmptyVal"] = "accept";
            m_ActiveOCB.ComponentProperty["Inp_NewPassword.Value"] = "";
            m_ActiveOCB.ComponentProperty["Inp_NewPassword.EmptyVal"] = "ignor";
			
            m_ActiveOCB.ComponentProperty["Inp_ConfirmPassword.EmptyVal"] = "accept";
            m_ActiveOCB.ComponentProperty["Inp_ConfirmPassword.Value"] = "";
            m_ActiveOCB.ComponentProperty["Inp_ConfirmPassword.EmptyVal"] = "ignor";
			RaiseExitScreenEvent(this);
		}
		#endregion
		#region 物件的Z_Focus改變反應
        /// <summary>
        /// Hints follow the focus. In the login and reset forms, the validated number is shown only
        /// after a user name is typed and once the password field is focused. The login hint
        /// appears only for user CALLENO, and the reset hint appears only for other users.
        /// </summary>
        private void m_ActiveOCB_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
		{
			switch (m_ShowType)
			{
				case EShowType.StdLogIn:
					if (m_FocusComponent == "Inp_UserPassword")
					{
                        // The user name is read from the "Value" property while the password field
                        // gains focus, so it is the name typed so far.
                        string userName = m_ActiveOCB.ComponentProperty["Inp_UserName.Value"];
						string numStr = AuthoManager.GetValidatedNumber(userName);
						
						// If the name is empty or AuthoManager returns no number, the method
						// returns here. No hint is set and the protect flag at the end is skipped,
						// even though focus is in a password field.
						if (userName.Length == 0 || numStr.Length == 0)
							return;
						
						// For any other user name no hint is put, and whatever hint was showing
						// before is left as it is.
						if (userName == "CALLENO")
						{
                            RaisePutHint(this, new HintEventArgs(string.Format(ResMap.Lookup("Autho::LogInValidateNumberHint"), numStr)));
						}
					}
					else
					{
                        // When focus moves to any field other than the password field, the hint is
                        // cleared with an empty string.
                        RaisePutHint(this, new HintEventArgs(""));
					}
					break;
				case EShowType.ResetPassword:
					if (m_FocusComponent == "Inp_UserPassword")
					{
                        string userName = m_ActiveOCB.ComponentProperty["Inp_UserName.Value"];
						string numStr = AuthoManager.GetValidatedNumber(userName);
						
						if (userName.Length == 0 || numStr.Length == 0)
							return;
						
						if (userName != "CALLENO")
						{
                            RaisePutHint(this, new HintEventArgs(string.Format(ResMap.Lookup("Autho::ResetValidateNumberHint"), numStr)));
						}
					}
					else
					{
                        RaisePutHint(this, new HintEventArgs(""));
					}
					break;
				case EShowType.ChangePassword:
					if (m_FocusComponent == "Inp_NewPassword" ||
					    m_FocusComponent == "Inp_ConfirmPassword")
					{
                        // Both the new and confirmation fields show the same hint; the
                        // current-password field clears it.
                        RaisePutHint(this, new HintEventArgs(ResMap.Lookup("Autho::ExpressionHint")));
					}
					else
					{
                        RaisePutHint(this, new HintEventArgs(""));
					}
					break;
			}
			
			// Set whenever focus lands in one of the four password fields, except in the
			// early-return case above.
			if (m_FocusComponent == "Inp_UserPassword" ||
			    m_FocusComponent == "Inp_NowPassword"  ||
			    m_FocusComponent == "Inp_NewPassword"  ||
			    m_FocusComponent == "Inp_ConfirmPassword")
			{
				MMIApi.bProtectOPLogPostKeydown = true;
			}
		}
		
		#endregion
	}
}

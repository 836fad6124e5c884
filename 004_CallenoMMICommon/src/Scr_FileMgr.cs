/*
 * File manager screen for the NC program directory. It shows a title line with the path and free
 * space, and a file list below it. The screen also hosts an import/export sub-screen, which
 * becomes ActivePanel while open. Named actions are registered with AddAction, and ProcessAction,
 * key presses and focus are forwarded to ActivePanel whenever it is set. While the screen is
 * shown, a 50 ms timer polls PLC bit C89 and switches to the program-selection menu when it turns
 * to 255. Create, copy, delete and rename work under Paths.CncDir.NC, and the title's free-space
 * figure is refreshed afterwards.
 */
#region using
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.OBControl;
using Calleno.OpenCNC;
#endregion	

namespace Calleno.MMICommon
{
	public class Scr_FileMgr : ScreenBase
	{
		/// <summary>
		/// Import/export sub-screen; it is created hidden behind the other controls and shown
		/// through SwitchScreen.
		/// </summary>
		private ScrFilI_O m_FileI_E;
		private OCLabel OCL_FileMgrTitle;
		private OBFileList OB_FileList;
		//每50ms偵測暫存器C89的值
		private Timer tmr_50ms;
		/// <summary>
		/// Value of C89 at the previous check, so that only a change to 255 triggers, not a steady
		/// 255.
		/// </summary>
		private byte Pre_C89;

		/// <summary>
		/// 改變螢幕layout為從上層Panel繼承
		/// </summary>  
		public void SiblingPanelLearning(Panel LearnPanel)
		{
			// Takes the same location and size as a panel in the same container.
			this.Location = LearnPanel.Location;
			this.Size = LearnPanel.Size;
		}

		public void ParentPanelLearning(Panel LearnPanel)
		{
			// Sits at the relaid-out origin and takes the panel's size, as when placed inside that
			// panel.
			this.Location = Tools.ReLayout.Point(0, 0);
			this.Size = LearnPanel.Size;
		}

       
		#region PreLoad
		public override void ProcessAction(object sender, ActionEventArgs e)
		{
			// DoI_E_Exit clears ActivePanel, so that action is not forwarded to the closed
			// import/export panel.
			if(e.Action == "DoI_E_Exit")
				DoI_E_Exit(sender, e);

			if(ActivePanel != null)
				ActivePanel.ProcessAction(sender,e);
		}
		#endregion

		public override void ScreenKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// An open sub-panel takes all keys; F9 help is given only when no panel is open.
			if(ActivePanel != null)
				ActivePanel.ScreenKeyDown(sender, e);
			else
			{
				if (e.KeyData == Keys.F9)
				{
					this.RaiseShowHelp(this, new CncHelpEventArgs("HelpFileMgr.htm", ""));
				}
			}
		}
		#region Screen Loading & PLC Message
		public override void On_Load(object sender, System.EventArgs e)
		{
			OnResize(e);
		}

		public override void On_Show(object sender, ActionEventArgs e)
		{
			// Free space is divided by 1000 before display, so 2,500,000 bytes shows as 2500KB.
			OCL_FileMgrTitle.Text = OB_FileList.DirPath + "    " + ResMap.Lookup("MMI::Program::RestSpace") + ": " + Tools.Disk.GetFreeSpace(Paths.CncDir.NC)/1000 + "KB";
			PutMainTitle(ResMap.Lookup("MMI::FileMgr::Title"));

			// Remembers the focused name before the refresh so focus can return to the same file
			// afterwards.
			string lstItem = OB_FileList.GetFileName(OB_FileList.FileIndex);
			OB_FileList.RefreshFileList();
			OB_FileList.SetFocus(lstItem);

			// C89 is sampled before the timer starts, so a value already at 255 at display time
			// does not trigger a menu change.
			Pre_C89=Cnc.PLC.CBit[89];						//記錄此刻C89的值	
			tmr_50ms.Enabled = true;
		
		}

		public override void On_Hide(object sender, ActionEventArgs e)
		{
			// Stops polling and list refreshing while hidden, and leaves multi-select mode.
			tmr_50ms.Enabled = false;
			this.OB_FileList.DisableRefresh();

			if (OB_FileList.MultiSelected == true)
				OB_FileList.MultiSelected = false;

        
			// The sub-panel is hidden, but ActivePanel stays assigned.
			if (ActivePanel != null)
				setScreenHide(ActivePanel);

		}
		#endregion

		#region Constructor
		public Scr_FileMgr()
		{
			// CreateScreen must run before PreLoad because it adds the import/export sub-screen
			// and sets ScreenName.
			CreateScreen();

			PreLoad();
			
			InitFenuActionDic();
		}
		#endregion

		#region Override and delegate
		public override void InitComponent()
		{
			if (isLoaded) return;

			OCL_FileMgrTitle	= new OCLabel();
			OB_FileList			= new OBFileList();
			tmr_50ms=new Timer();
          
			// OCL_FileMgrTitle
			this.OCL_FileMgrTitle.Font = new Font(MMIConfig.DefAppFontType,
				12f * (float)MMIConfig.ScreenStretch,
				FontStyle.Regular);
			this.OCL_FileMgrTitle.Location = Tools.ReLayout.Point(0, 0);
			this.OCL_FileMgrTitle.Size = Tools.ReLayout.Size(800, 25);
			this.OCL_FileMgrTitle.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.OCL_FileMgrTitle.Text = "";
            this.OCL_FileMgrTitle.BackColor = MMIConfig.ScrFileMgrTitleBackColor;
            this.OCL_FileMgrTitle.ForeColor = MMIConfig.ScrFileMgrTitleForeColor;
			// OB_FileList
			this.OB_FileList.OnFileSelected += new OBFileList.OnFileSelectedEventHandler(OB_FileList_OnFileSelected);
            this.OB_FileList.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.OB_FileList.BackColor = MMIConfig.ScrFileMgrBackColor;
            this.OB_FileList.ForeColor = MMIConfig.ScrFileMgrForeColor;
            this.OB_FileList.SelBackColor = MMIConfig.ScrFileMgrSelBackColor;
            this.OB_FileList.SelForeColor = MMIConfig.ScrFileMgrSelForeColor;

			// The multi-select column is added only when axis groups are enabled.
			OB_FileList.isSortByMultiMark = true;

			// 增加MultiSelect
			if (Machine.isEnableAxesGroup)
			{
				OB_FileList.AddMultiCol();
			}

			tmr_50ms.Interval = 50;													//50ms執行一次
			tmr_50ms.Tick += new EventHandler(tmr_50ms_Tick);						//50ms週期性的Tick event
			// The timer stays off until On_Show.
			tmr_50ms.Enabled = false;												//一開始不使用

			// 所有的東西放上去
			this.Controls.Add(this.OCL_FileMgrTitle);
			this.Controls.Add(this.OB_FileList);
			// The list is limited to the NC directory and the configured file type before the
			// first layout in On_Load.
			OB_FileList.SetPathFilter(Paths.CncDir.NC, MMIConfig.ScrFilemgr_FileType);
			On_Load(this, null);

		}
		#endregion
		#region 功能子程式  

		private void CreateScreen()
		{
			m_FileI_E = new ScrFilI_O();
			m_FileI_E.SetPopupbase(true);
			m_FileI_E.Location = Tools.ReLayout.Point(0, 5);
			m_FileI_E.Size = Tools.ReLayout.Size(730, 460);
			m_FileI_E.DoExitScreen += new DoExitScreenEventHandler(PopupMessageClose);
			m_FileI_E.DoBrowserAction += new DoBrowserActionEventHandler(RaiseBrowserAction);
			// Starts hidden and behind the list; closing it through DoExitScreen runs
			// PopupMessageClose.
			m_FileI_E.SendToBack();
			m_FileI_E.Visible = false;
            m_FileI_E.Text = "m_FileI_E";
			this.Controls.Add(this.m_FileI_E);
			ScreenName = "Scr_FileMgr";
		
		}

		protected override void OnResize(EventArgs e)
		{
			Rectangle r = GetClientRect();

			if(OCL_FileMgrTitle != null)
			{
				OCL_FileMgrTitle.Location = new Point(r.X,r.Y);
				// The title is a strip 25 stretched pixels high; at stretch 1.0 and client height
				// 400, the list starts 25 pixels down and is 375 high.
				OCL_FileMgrTitle.Size = new Size(r.Width,(int)(25 * MMIConfig.ScreenStretch));
			}

			if( OB_FileList != null)
			{
				OB_FileList.Location = new Point(r.X,r.Y+(int)(25 * MMIConfig.ScreenStretch));
				OB_FileList.Size = new Size(r.Width,r.Height - (int)(25 * MMIConfig.ScreenStretch));
			}

			if (m_FileI_E != null)
				m_FileI_E.Location = Tools.ReLayout.Point(35, 5);

			base.OnResize(e);
		}

		public override void SetChildFocus()
		{
			// Focus goes to the open sub-panel if there is one, otherwise to the file list.
			if (ActivePanel == null)
			{
				OB_FileList.SetFocus();
			}
			else
			{
				ActivePanel.SetChildFocus();
			}
		}

		private void PopupMessageClose(object sender, System.EventArgs e)
		{
			// Acts only if the sub-screen is visible, then restores the ".." menu.
			if(m_FileI_E.Visible == true)
			{
				m_FileI_E.Visible = false;
				m_FileI_E.SendToBack();
				RaiseChangeFenu(this, new HintEventArgs(".."));
			}
		}

		private void tmr_50ms_Tick(object sender, EventArgs e)
		{
			//此Procedure每50ms會檢查一次c89
			//如果與先前值不同且為255,跳換到"選擇程式"的按鈕功能區
			//此即為由runtime跳回file management時,因該次開程式,自動模式停止,需回復按鈕區為選擇程式
			byte temp_C89;
			temp_C89=Cnc.PLC.CBit[89];

			try
			{
				// Triggers only on a transition: 0→255 fires once, and 255→255 on later ticks does
				// nothing.
				if((Pre_C89!=temp_C89) && temp_C89==255)
				{
					this.RaiseBrowserAction(this,new ActionEventArgs("ShowMenuProgram"));
				}

			}
			catch(Exception ex)
			{
				ShowMessageBox.Show("Error: Scr_FileMgr => tmr_50ms_Tick "+ex.Message);
			}

			// The previous value is updated even after an exception, so the same transition is not
			// reported again.
			Pre_C89 = temp_C89;
}

		private void OB_FileList_OnFileSelected(object sender, OBFileList.SelectEventArgs e)
		{
			// Selecting a file in the macro directory does nothing.
			if(OB_FileList.InnerDirPath != Paths.Dir.Macro)
			{
				string strFileName=this.OB_FileList.GetFileName(e.m_SelectItem);

				Tools.NcFile.EFileStatus tStat = Tools.NcFile.CheckNCFileValid(strFileName);
				// An invalid NC file only returns focus to the list; the edit program name is left
				// unchanged.
				if(tStat != Tools.NcFile.EFileStatus.Normal)
				{
					this.SetChildFocus();
					return;
				}

				// Opening sets the program to edit and returns to the program menu.
				Cnc.EditProgramName=strFileName;
				RaiseBrowserAction(this, new ActionEventArgs("BackMenuProgram"));	
			}
		}

		private void m_FileI_E_DoExitScreen(object sender, System.EventArgs e)
		{
			ActivePanel = null;

			m_FileI_E.Visible = false;
			m_FileI_E.SendToBack();
			RaiseChangeFenu(this,new HintEventArgs((".."))); 
		}

		/// <summary>
		/// Write-only; setting it changes the list's directory.
		/// </summary>
		public string DirPath
		{
			set{OB_FileList.DirPath = value;}
		}

		public string TitleText
		{
			set{OCL_FileMgrTitle.Text = value;}
		}

		#region FuncEvent

		private void InitFenuActionDic()
		{
			// Maps function-menu action names to handlers; each name must match the menu's action
			// string.
			this.AddAction("ShowProgramFileMang", new DoActionHandler(this.ShowProgramFileMang));
			this.AddAction("DoNewFile", new DoActionHandler(DoNewFile));
			this.AddAction("DoCopyFile", new DoActionHandler(DoCopyFile));
			this.AddAction("DoDelFenu", new DoActionHandler(DoDelFenu));
			this.AddAction("ExitDelFenu", new DoActionHandler(ExitDelFenu));
			this.AddAction("DoDelSelect", new DoActionHandler(OB_FileList_SelectedFile));
			this.AddAction("DoDelSelectAll", new DoActionHandler(OB_FileList_SelectedAllFile));
			this.AddAction("DoCancelSelect", new DoActionHandler(OB_FileList_CancelSelectedAllFile));
			this.AddAction("DoDelCheckedFile", new DoActionHandler(DoDelCheckedFile));
			this.AddAction("DoDelAll", new DoActionHandler(DoDelAll));
			this.AddAction("DoInputFrmDisk", new DoActionHandler(DoInputFrmDisk));
			this.AddAction("DoOutputToDisk", new DoActionHandler(DoOutputToDisk));
			this.AddAction("DoOpenSelectedFile", new DoActionHandler(DoOpenSelectedFile));
			this.AddAction("AssignEditFileToMainProgInFM", new DoActionHandler(AssignEditFileToMainProg));
			this.AddAction("DoOpenFile", new DoActionHandler(DoOpenFile));
			this.AddAction("DoDelFile", new DoActionHandler(DoDelFile));
			this.AddAction("DoRenameFile", new DoActionHandler(DoRenameFile));
		}

		private void ShowProgramFileMang(object sender, EventArgs e)
		{
			// Switches away from any sub-panel and forgets it.
			this.RaiseSwitchScreen(this, false);
			ActivePanel = null;
		}

		/// <summary>
		/// 是否選取新檔的檢查程式
		/// </summary>
		/// <returns>是否為正確的檔名</returns>
		private bool IsInputFilenameOK()
		{
			// Checks InputBox.InputValue directly; an empty value is rejected with a message.
			if (InputBox.InputValue.Length == 0)
			{
				ShowMessageBox.Show(ResMap.Lookup("MMI::InputCorrectName"));
				return false;
			}

			// The name must pass both the filename check and the extension check for the
			// configured NC file type.
			bool isValidFileName = Tools.Disk.File.IsValidFilename(InputBox.InputValue) &&
				Tools.Disk.File.IsValidExtension(InputBox.InputValue, MMIConfig.ScrFilemgr_FileType);
			if (!isValidFileName)
			{
				ShowMessageBox.Show(InputBox.InputValue + ": " + ResMap.Lookup("MMI::InvalidNameInput"));
				return false;
			}
			return true;
		}

		private void DoNewFile(object sender, EventArgs e)
		{
			if (InputBox.Show(ResMap.Lookup("MMI::Program::InputFile"),
				ResMap.Lookup("MMI::FileMgr::Title"), "") == DialogResult.OK)
			{
				string strFileName = InputBox.InputValue.Trim();

				// The validity check runs on the raw input, while the trimmed copy is used from
				// here on.
				if (!IsInputFilenameOK())
					return;

				int wideCharCounter = 0;
				char[] FileNameC = strFileName.ToCharArray();
				for (int i = 0; i < FileNameC.Length; i++)
				{
					// Characters with a code above 256 count twice; for example, 30 ASCII
					// characters plus 1 such character give 31 + 1 = 32, which exceeds 31 and is
					// rejected.
					if (FileNameC[i] > 256) wideCharCounter++;
				}
				if (FileNameC.Length + wideCharCounter > 31)
				{
					ShowMessageBox.Show(ResMap.Lookup("MMI::AssignMain::NCNameLimit"));
					return;
				}

				// Set before the existence check, so an existing file of that name is opened
				// instead of being recreated.
				Cnc.EditProgramName = strFileName;

				if (System.IO.File.Exists(Paths.CncDir.NC + "\\" + strFileName) == false)
				{
					try
					{
						// 新增要用的
						using (System.IO.StreamWriter sw = System.IO.File.CreateText(Paths.CncDir.NC + "\\" + strFileName))
						{
							if (Machine.isEnableAxesGroup)
							{
								// Writes one "$n" header per mode group; each WriteLine adds a
								// further line break, so 2 groups give "$1", a blank line, "$2", a
								// blank line.
								for (int i = 0; i < Cnc.OptionProtect.getModeGroupCoordNumber(); ++i)
									sw.WriteLine("$" + (i+1).ToString() + "\r\n");
							}
							else
							{
								sw.WriteLine("");
							}
						}
					}
					catch( Exception ex )
					{
						// A creation error is shown, but the list refresh and the switch to the
						// program menu still follow.
						ShowMessageBox.Show( ex.Message, ResMap.Lookup("MMI::FileMgr::Title") );
					}
				}
				OB_FileList.RefreshFileList();
				OB_FileList.SetFocus(strFileName);

				RaiseBrowserAction(this, new ActionEventArgs("BackMenuProgram"));

			}
		}

		private void DoCopyFile(object sender, EventArgs e)
		{
			// A negative FileIndex means no file is focused, so nothing is copied.
			if (OB_FileList.FileIndex >= 0)
			{
				string strExistFile = Paths.CncDir.NC + "\\" + OB_FileList.GetFileName(OB_FileList.FileIndex);
				
				if (InputBox.Show(ResMap.Lookup("MMI::Program::CopyFile"),
					ResMap.Lookup("MMI::FileMgr::Title"), "") == DialogResult.OK)
				{
					if (!IsInputFilenameOK())
						return;
					// The copy target is refused if the machine is using a file of that name.
					if (Machine.isFileInUse(InputBox.InputValue))
					{
						ShowMessageBox.Show(InputBox.InputValue + ResMap.Lookup("MMI::Program::OverWriteInhibit"));
						OB_FileList.SetFocus();
						return ;

					}
					string strNewFile = Paths.CncDir.NC + "\\" + InputBox.InputValue;

					//for Group program size more than 32k bytes
					OB_FileList.MergeHugeNc(strExistFile, strNewFile);

					((OCLabel)OCL_FileMgrTitle).Text = OB_FileList.DirPath + "    " + ResMap.Lookup("MMI::Program::RestSpace") + ": " + Tools.Disk.GetFreeSpace(Paths.CncDir.NC) / 1000 + "KB";
					OB_FileList.RefreshFileList();
					OB_FileList.SetFocus(InputBox.InputValue);

				}
			}
		}

		public void DoDelFenu(object sender, EventArgs e)
		{ 
			// Enters multi-select mode for deletion and closes any open sub-panel so the list gets
			// focus.
			OB_FileList.MultiSelected = true;

			if (ActivePanel != null)
			{
				setScreenHide(ActivePanel);
				ActivePanel = null;
			}

			OB_FileList.SetFocus();
		}

		private void ExitDelFenu(object sender, EventArgs e)
		{
			OB_FileList.MultiSelected = false;
		}

		public void OB_FileList_SelectedFile(object sender, EventArgs e)
		{
			if (this.OB_FileList != null)
				this.OB_FileList.SelectedFile();
		}

		public void OB_FileList_SelectedAllFile(object sender, EventArgs e)
		{
			if (this.OB_FileList != null)
				this.OB_FileList.SelectedAllFile();
		}

		public void OB_FileList_CancelSelectedAllFile(object sender, EventArgs e)
		{
			if (this.OB_FileList != null)
				this.OB_FileList.CancelSelectedAllFile();
		}

		public void DoDelCheckedFile(object sender, EventArgs e)
		{
			// After deletion the free space changes, so the title is rebuilt.
			OB_FileList.DeleteCheckedFile();
			((OCLabel)OCL_FileMgrTitle).Text = OB_FileList.DirPath + "    " +
				ResMap.Lookup("MMI::Program::RestSpace") + ": " + Tools.Disk.GetFreeSpace(Paths.CncDir.NC)
				/1000 + "KB";
			OB_FileList.SetFocus();
		}

		public void DoDelAll(object sender, EventArgs e)
		{

			OB_FileList.DeleteAllFile();
			((OCLabel)OCL_FileMgrTitle).Text = OB_FileList.DirPath + "    " +
				ResMap.Lookup("MMI::Program::RestSpace") + ": " + Tools.Disk.GetFreeSpace(Paths.CncDir.NC) 
				/1000 + "KB";
			OB_FileList.SetFocus();
		}

		private void DoInputFrmDisk(object sender, EventArgs e)
		{
			// List refreshing stays off while the import/export panel is open; On_Hide also
			// disables it.
			OB_FileList.DisableRefresh();
			this.SwitchScreen(m_FileI_E);
			// For import the external device is the source and the NC directory the target, with
			// false; export swaps them and passes true.
			m_FileI_E.Set_I_E_Path(MMIApi.ExternalDevice(), Paths.CncDir.NC, false);
		}

		private void DoOutputToDisk(object sender, EventArgs e)
		{
			OB_FileList.DisableRefresh();
			this.SwitchScreen(m_FileI_E);
			m_FileI_E.Set_I_E_Path(Paths.CncDir.NC, MMIApi.ExternalDevice(), true);
		}

		private void SwitchScreen(ScreenBase TargetScreen)
		{
			// The previous panel is hidden only when it differs from the target, but DoShow always
			// runs, so re-selecting the same panel shows it again.
			if (ActivePanel != TargetScreen)
			{
				if (ActivePanel != null)
				{
					setScreenHide(ActivePanel);
				}
				setScreenFront(TargetScreen);
				ActivePanel = TargetScreen;
			}

			DoShow(TargetScreen);
		}

		private void DoI_E_Exit(object sender, EventArgs e)
		{
			setScreenHide(m_FileI_E);
			ActivePanel = null;

			string lstItem;
			// The focused name is read before DirPath is reset to the NC directory, so focus can
			// return to it.
			lstItem = OB_FileList.GetFileName(OB_FileList.FileIndex);
			OB_FileList.DirPath = Paths.CncDir.NC;
			((OCLabel)OCL_FileMgrTitle).Text = OB_FileList.DirPath + "    " + ResMap.Lookup("MMI::Program::RestSpace") + ": " + Tools.Disk.GetFreeSpace(Paths.CncDir.NC) / 1000 + "KB";
			OB_FileList.SetFocus(lstItem);
		}

		private void DoOpenSelectedFile(object sender, EventArgs e)
		{
			string strFileName=this.OB_FileList.GetFileName(this.OB_FileList.FileIndex);

			Tools.NcFile.EFileStatus tStat = Tools.NcFile.CheckNCFileValid(strFileName);
			if(tStat != Tools.NcFile.EFileStatus.Normal)
			{
				this.SetChildFocus();
				return;
			}

			Cnc.EditProgramName=strFileName;
			RaiseBrowserAction(this, new ActionEventArgs("BackMenuProgram"));
		}

		private void AssignEditFileToMainProg(object sender, EventArgs e)
		{
			// Only the name and extension are passed to validation and main-program selection.
			string strName = Tools.Disk.File.NameAndExt(OB_FileList.GetFileName(OB_FileList.FileIndex));
			Tools.NcFile.EFileStatus tStat = Tools.NcFile.CheckNCFileValid(strName);
			if(tStat != Tools.NcFile.EFileStatus.Normal)
			{
				this.SetChildFocus();
				return;
			}
			MMIApi.SelectMainProgram(strName);
            if (strName != "NETDNC")                    //DNC no need to call ResetDNCData
            {
                RaiseBrowserAction(this, new ActionEventArgs("ResetDNCData"));
            }
			// After the main program is assigned, the run menu is shown.
			RaiseBrowserAction(this, new ActionEventArgs("ShowMenuRun"));
		}

		private void DoOpenFile(object sender, EventArgs e)
		{
			// Uses the value from the most recent input dialog; this action shows no dialog
			// itself.
			Tools.NcFile.EFileStatus tStat = Tools.NcFile.CheckNCFileValid(InputBox.InputValue);
			if(tStat != Tools.NcFile.EFileStatus.Normal)
			{
				this.SetChildFocus();
				return;
			}

			Cnc.EditProgramName = InputBox.InputValue;
			RaiseBrowserAction(this, new ActionEventArgs("BackMenuProgram"));
		}

		private void DoDelFile(object sender, EventArgs e)
		{
			if (OB_FileList.FileIndex >= 0)
			{					
				// Deleting a file the machine is using is refused with a message.
				if (Machine.isFileInUse(OB_FileList.GetFileName(OB_FileList.FileIndex)))
				{
					ShowMessageBox.Show(OB_FileList.GetFileName(OB_FileList.FileIndex) + ResMap.Lookup("MMI::Program::DelFileInhibit"), ResMap.Lookup("MMI::FileMgr::Title"));
					OB_FileList.SetFocus();
					return ;
				}

				string strFile = Paths.CncDir.NC + "\\" + OB_FileList.GetFileName(OB_FileList.FileIndex);
				OB_FileList.DeleteFile(strFile);

				((OCLabel)OCL_FileMgrTitle).Text = OB_FileList.DirPath + "    " + ResMap.Lookup("MMI::Program::RestSpace") + ": " + Tools.Disk.GetFreeSpace(Paths.CncDir.NC) / 1000 + "KB";

				OB_FileList.SetFocus();
			}
		}

		private void DoRenameFile(object sender, EventArgs e)
		{
			// Renaming needs a focused file, and both the old and the new name must not be in use.
			if (OB_FileList.FileIndex >= 0)
			{					
				if (Machine.isFileInUse(OB_FileList.GetFileName(OB_FileList.FileIndex)))
				{
					ShowMessageBox.Show(OB_FileList.GetFileName(OB_FileList.FileIndex) + ResMap.Lookup("MMI::Program::RenFileInhibit"));
					OB_FileList.SetFocus();
					return ;
				}
				string strFile=Paths.CncDir.NC + "\\" + OB_FileList.GetFileName(OB_FileList.FileIndex);

				if (InputBox.Show(ResMap.Lookup("MMI::Program::RenFile"),
					ResMap.Lookup("MMI::FileMgr::Title"), "") == DialogResult.OK)
				{
					// Only an empty name is rejected here; IsInputFilenameOK is not applied.
					if (InputBox.InputValue.Length  != 0)
					{
						if (Machine.isFileInUse(InputBox.InputValue))
						{
							ShowMessageBox.Show(InputBox.InputValue + ResMap.Lookup("MMI::Program::RenFileInhibit"));
							OB_FileList.SetFocus();
							return ;
						}
						string strNewFile = Paths.CncDir.NC + "\\" + InputBox.InputValue;
						OB_FileList.RenameFile(strFile, strNewFile);
						((OCLabel)OCL_FileMgrTitle).Text = OB_FileList.DirPath + "    " + ResMap.Lookup("MMI::Program::RestSpace") + ": " + Tools.Disk.GetFreeSpace(Paths.CncDir.NC) / 1000 + "KB";
						OB_FileList.SetFocus();
					}
				}
			}
		}

		#endregion

		#endregion
	}
}

/*
 * Resolves resource and working-directory paths for the CNC front end, and supplies an alarm list
 * screen and a help browser window that rely on those paths. Creating the static Res instance sets
 * the shared root first, then builds the search roots of Std, Prd and Maker, which Res.RePath
 * searches in the order Maker, Prd, Std. Dir and CncDir derive NC, user and system folders from
 * the CNC directory lookups and cache each one on first read. ScrAlarm shows pending or history
 * alarms, saves them to a text file and raises help for the selected alarm on F9. Frm_Help turns
 * such a help request into a file URI found through Paths.Res.RePath.
 */
using System;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;

namespace Calleno.MMICommon
{
	#region 路徑管理
	/// <summary>
	/// Groups the path helpers: Res resolves resource files across several roots, while Dir and
	/// CncDir hand out cached folder paths.
	/// </summary>
	public class Paths
	{
		///<summary>
		///取得各資料夾路徑
		///</summary>
		public Paths()
		{
		}
		/// <summary>
		/// Every static member below is filled by the constructor, which runs once through the
		/// static m_Platform field, so the roots are ready before RePath first reads them.
		/// </summary>
		public class Res
		{
			///<summary>
			///取得標準資料根目錄路徑
			///</summary>
			///<return>標準資料根目錄路徑</return>
			public static string RootDir;
			/// <summary>
			/// Every resource root in search order: the Maker root first, then the Prd roots, then
			/// the Std roots, matching the precedence RePath uses.
			/// </summary>
			public static System.Collections.Generic.List<string> ListRes;
			///<summary>
			///Res的建構式
			///</summary>
			public Res()
			{
				// RootDir must be assigned before Std, Prd and Maker are constructed, because each
				// of them builds its roots from it.
				RootDir = System.IO.Path.GetFullPath(Cnc.LookupDirs("Shared"));
				// These instances are not kept; they are created only to run constructors that
				// fill the static Roots, PrdDir, Root and Common fields.
				Std stdp = new Std();
				Prd prdp = new Prd();
				Maker makerp = new Maker();
                // This must run after the three constructors above, since it copies the lists they
                // just built.
                ListRes = GetAllResList();
			}
			///<summary>
			///透過各版本尋找路徑
			///</summary>
			///<return>所尋找到檔案</return>
			public static string RePath(string filename)
			{
				string path = "";
				// Each lookup returns the input unchanged on a miss, so File.Exists decides
				// whether the lookup found the file. The first hit wins, which lets Maker files
				// override Prd files and Prd files override Std files.
				path = Maker.RePath(filename);
				if (File.Exists(path)) return path;
				path = Prd.RePath(filename);
				if (File.Exists(path)) return path;
				path = Std.RePath(filename);
				if (File.Exists(path)) return path;

				// When no root has the file, the caller gets back the same relative name it passed
				// in.
				return filename;
			}
             ///<summary>
            ///取得所有資源根目錄
            ///</summary>
            ///<return>List</return>
            private static System.Collections.Generic.List<string> GetAllResList()
            {
                // The order here mirrors RePath, so ListRes[0] is always the Maker root.
                System.Collections.Generic.List<string> AddList = new System.Collections.Generic.List<string>();
                AddList.Add(Maker.Root);
                AddList.AddRange(Prd.Roots);
                AddList.AddRange(Std.Roots);
                return AddList;
            }
			/// <summary>
			/// This initializer runs the Res constructor when the Res type is initialized, which
			/// performs all the root setup above.
			/// </summary>
			private static Res m_Platform = new Res();
			///<summary>
			///Std的共有版本路徑
			///</summary>
			public class Std
			{
				/// <summary>
				/// Std search roots, ordered from the deepest configured folder to the shallowest
				/// one that exists.
				/// </summary>
				public static System.Collections.Generic.List<string> Roots;
				///<summary>
				///Std的建構式
				///</summary>
				public Std()
				{
					// GetMMIResList reads Res.RootDir, so this only gives full paths once RootDir
					// has been set.
					Roots = GetMMIResList();
				}
				///<summary>
				///共有版本的基礎路徑
				///</summary>
				///<return>共有版本的基礎路徑</return>
				public static string GetBasicRoot()
				{
					// The last entry is the shallowest existing folder, because GetMMIResList adds
					// folders from deepest to shallowest. Roots must hold at least one entry here,
					// since the index used is Count - 1.
					int temp = Roots.Count;
					return Roots[temp - 1];
				}
				///<summary>
				///透過共有版本建置路徑並檢查是否有相對應MMI 檔案存在
				///</summary>
				///<return>所尋找到檔案</return>
				public static string RePath(string filename)
				{
					// The first pass looks for the exact name in each root, deepest first, before
					// any .mas fallback is tried.
					for (int index = 0; index<Roots.Count; index++)
					{
						if (File.Exists(Roots[index]+"\\"+filename))
						{
							return Roots[index]+"\\"+filename;
						}
					}
					// The second pass looks for a file with the same name and relative folder but
					// a .mas extension. For "Scr\Main.xml" it checks "<root>\Scr\Main.mas".
					for (int index = 0; index<Roots.Count; index++)
					{
						if (File.Exists(Roots[index]+"\\"
							+ Path.GetDirectoryName(filename)
							+ "\\"
							+ Path.GetFileNameWithoutExtension(filename)
							+ ".mas"))
						{
							return (Roots[index]
								+ "\\"
								+ Path.GetDirectoryName(filename)
								+ "\\"
								+ Path.GetFileNameWithoutExtension(filename)
								+ ".mas");
						}
					}
					// When neither pass finds a file, the name is returned as given, which
					// Res.RePath treats as a miss.
					return filename;
				}

				///<summary>
				///地方用的共有MMI檔案夾路徑
				///</summary>
				///<return>地方用的共有MMI檔案夾路徑</return>
				private List<string> GetMMIResList()
				{
					List<string> DirArray = new List<string>();
					// The configured value is a space-separated list of nested folder names, each
					// one inside the one before it.
					string Order = Cnc.LookupDirs("StdMMIResource");
					string[] s = Order.Split(' ');
					// Turns the names into cumulative relative paths: "X Y Z" becomes "X", "X\Y",
					// "X\Y\Z".
					for (int i = 1; i<s.Length; i++)
						s[i] = s[i-1]+"\\"+s[i];
					// Walks backwards so the deepest path is added first, and keeps only folders
					// that exist under RootDir. With "X Y Z" where only X and X\Y exist, Roots
					// becomes [RootDir\X\Y, RootDir\X].
					for (int i = s.Length; i>0; i--)
					{
						if (Directory.Exists(Path.Combine(RootDir, s[i-1])))
						{
							DirArray.Add(Path.Combine(RootDir,s[i-1]));
						}
					}
					return DirArray;
				}
			}
			///<summary>
			///製作工具路徑
			///</summary>
			public class Maker
			{
				///<summary>
				///製作工具根目錄
				///</summary>
                public static string Root = Res.RootDir + @"\OCRes";

				///<summary>
				///製作工具共有MMI檔案夾路徑
				///</summary>
				public static string Common = Root+@"\Common";
				///<summary>
				///製作工具的建構式
				///</summary>
				public Maker()
				{
					// Sets Root and Common again from the RootDir that is now assigned, so their
					// values do not depend on when the field initializers above ran.
					Root = Res.RootDir + @"\OCRes";
					Common = Root + @"\Common";
				}
				///<summary>
				///透過製作工具建置路徑並檢查是否有相對應MMI 檔案存在
				///</summary>
				///<return>所尋找到MMI 檔案</return>
				public static string RePath(string filename)
				{
					// Maker has a single root. The exact name is tried first, then the .mas
					// variant in the same relative folder, as Std does.
					if (File.Exists(Root + @"\" + filename))
					{
						return Root + @"\" + filename;
					}
					// For "Scr\Main.xml" this checks "<Root>\Scr\Main.mas". Only when both checks
					// fail is the input returned unchanged.
					if (File.Exists(Root + @"\" + Path.GetDirectoryName(filename) + @"\" + Path.GetFileNameWithoutExtension(filename) + @".mas"))
					{
						return Root + @"\" + Path.GetDirectoryName(filename) + @"\" + Path.GetFileNameWithoutExtension(filename) + ".mas";
					}
					return filename;
				}
			}
			///<summary>
			///開發客戶路徑
			///</summary>
			public class Prd
			{
				///<summary>
				///開發客戶根目錄
				///</summary>
				public static string PrdDir;
				///<summary>
				///開發客戶共有MMI檔案夾路徑
				///</summary>
                public static System.Collections.Generic.List<string> Roots;
				///<summary>
				///Prd的建構式
				///</summary>
				public Prd()
                {
					// PrdDir has to be set before GetMMIResList runs, because that method lists
					// PrdDir's subfolders.
					PrdDir = RootDir + @"\PrdMMIRes";
                    Roots = GetMMIResList();
				}
				///<summary>
				///透過開發客戶版本建置路徑並檢查是否有相對應MMI 檔案存在
				///</summary>
				///<return>所尋找到MMI 檔案</return>
				public static string RePath(string filename)
				{
					// Same two-pass search as Std.RePath: exact names in every root first, then
					// .mas variants.
					for (int index = 0; index < Roots.Count; index++)
					{
						if (File.Exists(Roots[index] + @"\" + filename))
						{
							return Roots[index] + @"\" + filename;
						}
					}
					for (int index = 0; index < Roots.Count; index++)
					{
						if (File.Exists(Roots[index] + @"\"
							+ Path.GetDirectoryName(filename) + @"\"
							+ Path.GetFileNameWithoutExtension(filename) + @".mas"))
						{
							return (Roots[index] + @"\"
								+ Path.GetDirectoryName(filename) + @"\"
								+ Path.GetFileNameWithoutExtension(filename) + @".mas");
						}
					}
					return filename;
				}
				///<summary>
				///找尋各客戶版本路徑
				///</summary>
				///<return>客戶版本路徑</return>
				private List<string> GetMMIResList()
				{
					List<string> DirArray = new List<string>();
					// A missing PrdDir leaves Roots empty, so Prd.RePath then always returns the
					// input and Res falls through to Std.
					if (Directory.Exists(PrdDir))
					{
						DirectoryInfo Dc = new DirectoryInfo(PrdDir);
						DirectoryInfo[] Dirs = Dc.GetDirectories();
						// Adds every subfolder of PrdDir, in the reverse of the order
						// GetDirectories returns them. The loop runs from Length down to 1 and
						// indexes with i - 1.
						for (int i = Dirs.Length; i > 0; i--)
						{
							DirArray.Add(Dirs[i - 1].FullName);
						}
					}
					return DirArray;
				}
			}
		}

		///<summary>
		///NC及匯出檔案路徑
		///</summary>
		public class Dir
		{
			///<summary>
			///GNC檔案匯出資料夾路徑
			///</summary>
			///<return>GNC匯路徑</return>
			public static string GNC
			{
				get
				{
					// The value is computed on the first read and kept. No member here clears it,
					// so later changes to the NcFiles lookup are not picked up.
					if (m_GNC != null)
						return m_GNC;
					m_GNC = m_NcFiles + @"\..\GNcFiles";
					return m_GNC;
				}
			}
			private static string m_GNC = null;

			///<summary>
			///註冊檔案路徑
			///</summary>
			private static readonly string m_RegDir = Cnc.LookupDirs("RegDir");

			///<summary>
			///NC檔案路徑
			///</summary>
			private static readonly string m_NcFiles = Cnc.LookupDirs("NcFiles");

			///<summary>
			///User檔案路徑
			///</summary>
			private static string m_User = null;
			public static string User
			{
				get
				{
					if (m_User != null)
						return m_User;
					// A configured RegDir takes precedence. Otherwise the folder is User next to
					// NcFiles, kept as a literal "..\" path without normalizing. UserTmp and
					// PtrScr build on this value, so they follow the same choice.
					if (m_RegDir != null)
						m_User = m_RegDir;
					else
						m_User = m_NcFiles + @"\..\User";
					return m_User;
				}
			}
			///<summary>
			///User暫存檔案路徑
			///</summary>
			private static string m_UserTmp = null;
			public static string UserTmp
			{
				get
				{
					if (m_UserTmp != null)
						return m_UserTmp;
					m_UserTmp = User + @"\Tmp";
					return m_UserTmp;
				}
			}

			///<summary>
			///User檔案多包一層的路徑
			///</summary>
			private static string m_UserDisk = null;
			public static string UserDisk
			{
				get
				{
					if (m_UserDisk != null)
						return m_UserDisk;
					// Two levels above NcFiles, left as the unnormalized "NcFiles\..\.." string.
					m_UserDisk = m_NcFiles + @"\..\..";
					return m_UserDisk;
				}
			}

			///<summary>
			///User預設路徑截圖
			///</summary>
			private static string m_PtrScr = null;
			public static string PtrScr
			{
				get
				{
					if (m_PtrScr != null)
						return m_PtrScr;
					m_PtrScr = User + @"\PtrScr";
					return m_PtrScr;
				}
			}

			///<summary>
			///巨集檔案路徑
			///</summary>
			///<return>MACRO檔案路徑</return>
			private static string m_Macro = null;
			public static string Macro
			{
				get
				{
					if (m_Macro != null)
						return m_Macro;
					m_Macro = m_System + @"\Macro";
					return m_Macro;
				}
			}

			///<summary>
			///PLC檔案路徑
			///</summary>
			///<return>LADDER檔案路徑</return>
			private static string m_Ladder = null;
			public static string Ladder
			{
				get
				{
					if (m_Ladder != null)
						return m_Ladder;
					m_Ladder = m_System + @"\Ladder";
					return m_Ladder;
				}
			}

			///<summary>
			///lst參數資料匯出路徑
			///</summary>
			///<return>lst參數資料匯出路徑</return>
			private static string m_Param = null;
			public static string Param
			{
				get
				{
					if (m_Param != null)
						return m_Param;
					m_Param = m_System + @"\Data";
					return m_Param;
				}
			}

			///<summary>
			///系統檔
			///</summary>
			///<return>系統檔</return>
			private static readonly string m_System = Cnc.LookupDirs("System");
			public static string Sys
			{
				get
				{
					// Sys is not cached separately; it returns the readonly lookup taken during
					// type initialization.
					return m_System;
				}
			}

			///<summary>
			///CndToPlc匯出系統檔路徑
			///</summary>
			///<return>CndToPlc匯出系統檔路徑</return>
			private static string m_SysRes = null;
			public static string SysRes
			{
				get
				{
					if (m_SysRes != null)
						return m_SysRes;
					m_SysRes = m_System + @"\Res";
					return m_SysRes;
				}
			}
		}

		///<summary>
		///CNC檔案及匯出檔案路徑
		///</summary>
		public class CncDir
		{
			///<summary>
			///NC檔案路徑
			///</summary>
			///<return>NC檔案路徑</return>
			private static string m_NC = null;
			/// <summary>
			/// Mirrors Dir but reads every folder through Cnc.LookupCncDirs instead of
			/// Cnc.LookupDirs.
			/// </summary>
			public static string NC
			{
				get
				{
					if(m_NC != null) 
						return m_NC;
					// CncCurDir is preferred, and NcFiles is used when that value trims to empty.
					string tempPath = Cnc.LookupCncDirs("CncCurDir").Trim();
					if(tempPath == null || tempPath == "") tempPath = Cnc.LookupCncDirs("NcFiles").Trim();
					// Strips trailing backslashes but keeps at least one character: "D:\NC\\"
					// becomes "D:\NC", while a lone "\" stays as it is.
					while(tempPath.Length > 1 && tempPath.Substring(tempPath.Length - 1, 1) == "\\") 
						tempPath = tempPath.Substring(0, tempPath.Length - 1);
					m_NC = tempPath;
					return m_NC;
				}
			}

			///<summary>
			///GNC檔案匯出資料夾路徑
			///</summary>
			///<return>GNC匯路徑</return>
			private static string m_GNC = null;
			public static string GNC
			{
				get
				{
					if (m_GNC != null)
						return m_GNC;
					// GNC is derived from the NcFiles lookup, not from the NC property above, so
					// it does not follow CncCurDir.
					m_GNC = m_NcFiles + @"\..\GNcFiles";
					return m_GNC;
				}
			}

			///<summary>
			///註冊檔案路徑
			///</summary>
			private static readonly string m_RegDir = Cnc.LookupCncDirs("RegDir");

			///<summary>
			///NC檔案路徑
			///</summary>
			private static readonly string m_NcFiles = Cnc.LookupCncDirs("NcFiles");

			///<summary>
			///User檔案路徑
			///</summary>
			private static string m_User = null;
			public static string User
			{
				get
				{
					if (m_User != null)
						return m_User;
					// Same precedence as Dir.User: RegDir when it is set, otherwise User next to
					// NcFiles.
					if (m_RegDir != null)
						m_User = m_RegDir;
					else
						m_User = m_NcFiles + @"\..\User";
					return m_User;
				}
			}
			///<summary>
			///User暫存檔案路徑
			///</summary>
			private static string m_UserTmp = null;
			public static string UserTmp
			{
				get
				{
					if (m_UserTmp != null)
						return m_UserTmp;
					m_UserTmp = User + @"\Tmp";
					return m_UserTmp;
				}
			}

			///<summary>
			///User檔案多包一層的路徑
			///</summary>
			private static string m_UserDisk = null;
			public static string UserDisk
			{
				get
				{
					if (m_UserDisk != null)
						return m_UserDisk;
					m_UserDisk = m_NcFiles + @"\..\..";
					return m_UserDisk;
				}
			}

			///<summary>
			///User預設路徑截圖
			///</summary>
			private static string m_PtrScr = null;
			public static string PtrScr
			{
				get
				{
					if (m_PtrScr != null)
						return m_PtrScr;
					m_PtrScr = User + @"\PtrScr";
					return m_PtrScr;
				}
			}

			///<summary>
			///巨集檔案路徑
			///</summary>
			///<return>MACRO檔案路徑</return>
			private static string m_Macro = null;
			public static string Macro
			{
				get
				{
					if (m_Macro != null)
						return m_Macro;
					m_Macro = m_System + @"\Macro";
					return m_Macro;
				}
			}

			///<summary>
			///PLC檔案路徑
			///</summary>
			///<return>LADDER檔案路徑</return>
			private static string m_Ladder = null;
			public static string Ladder
			{
				get
				{
					if (m_Ladder != null)
						return m_Ladder;
					m_Ladder = m_System + @"\Ladder";
					return m_Ladder;
				}
			}

			///<summary>
			///lst參數資料匯出路徑
			///</summary>
			///<return>lst參數資料匯出路徑</return>
			private static string m_Param = null;
			public static string Param
			{
				get
				{
					if (m_Param != null)
						return m_Param;
					m_Param = m_System + @"\Data";
					return m_Param;
				}
			}

			///<summary>
			///系統檔
			///</summary>
			///<return>系統檔</return>
			private static readonly string m_System = Cnc.LookupCncDirs("System");
			public static string Sys
			{
				get
				{
					return m_System;
				}
			}

			///<summary>
			///CndToPlc匯出系統檔路徑
			///</summary>
			///<return>CndToPlc匯出系統檔路徑</return>
			private static string m_SysRes = null;
			public static string SysRes
			{
				get
				{
					if (m_SysRes != null)
						return m_SysRes;
					m_SysRes = m_System + @"\Res";
					return m_SysRes;
				}
			}
		}
	}
	#endregion
    #region MMI原生
    ///<summary>
    ///MC-Studio原生screen
    ///</summary>
    public class ScrAlarm : ScreenBase
	{
		///<summary>
		///
		///<param name="AlarmScreen">螢幕狀況 1=pending 2=history</param>
		///</summary>
		private int AlarmScreen = 1;	

		///<summary>
		///ListView List名
		///</summary>
		private ListView Lst_AlarmList;

		///<summary>
		///alarm檔案名稱
		///</summary>
		private string AlarmSaveFileName;

		/// <summary>
		/// Used for the overwrite confirmation in DoSaveAlarm, where any answer other than Yes
		/// cancels the save.
		/// </summary>
		private MMI_MessageBox.InputButton buttons = MMI_MessageBox.InputButton.YesNo;

		///<summary>
		///ScrAlarm建構式負責建立螢幕及呼叫功能方法建立
		///</summary>
		public ScrAlarm()
		{
			// ScreenName is set before the actions are registered with the base screen.
			CreateScreen();
			InitFenuActionDic();
		}

		///<summary>
		///將焦點設定到警報清單
		///</summary>
		public override void SetChildFocus()
            {
			Lst_AlarmList.Focus();
		}

		///<summary>
        ///設定平行元的載入訊息並建立screen
        ///<param name= "LearnPanel" >LearnPanel</param>
        ///</summary>
		public void SiblingPanelLearning(System.Windows.Forms.Panel LearnPanel)
		{
			// Takes the sibling panel's position and size. ParentPanelLearning instead places the
			// screen at the parent's origin.
			this.Location = LearnPanel.Location;
			this.Size = LearnPanel.Size;
			CreateScreen();
			PreLoad();
		}

		///<summary>
        ///設定父元的載入訊息並建立screen
        ///<param name= "LearnPanel" >LearnPanel</param>
        ///</summary>
		public void ParentPanelLearning(System.Windows.Forms.Panel LearnPanel)
		{
			// Located at 0,0 because the screen sits inside the panel whose size it copies.
			this.Location = ReLayout.Point(0, 0);
			this.Size = LearnPanel.Size;
			CreateScreen();
			PreLoad();
		}

		///<summary>
        ///SHIFT+F5 SCREEN 03 current alarm active  By PG-01 ALARM
        ///<param name="sender">sender</param>
		///<param name="e">e</param>
        ///</summary>
		private void ShowMenuAlarm(object sender, EventArgs e)
		{
			// AlarmScreen, the color, the list contents and the default save name all switch
			// together. DoSaveAlarm and ScreenKeyDown read AlarmScreen to decide whether they work
			// on pending or history alarms.
			RaiseSwitchScreen(this,false);
			AlarmScreen = 1;	
            Lst_AlarmList.ForeColor = MMIConfig.ScrAlarmPendForeColor;
			RefreshAlarm(0);	
			// Only the suggested file name for the save dialog is set here; the user can still
			// change it.
			AlarmSaveFileName  = "Actalm.txt"; 
        }

		///<summary>
        ///SCREAN417 SHIFT+F7 LST COPY PROCESS HISTORY ALARM
        ///<param name="sender">sender</param>
		///<param name="e">e</param>
        ///</summary>
		private void DoShowHistoryAlarm(object sender, EventArgs e) 
		{
			RaiseSwitchScreen(this,false);
			AlarmScreen = 2;
            Lst_AlarmList.ForeColor = MMIConfig.ScrAlarmForeColor;
			RefreshAlarm(1);	
			AlarmSaveFileName  = "Histalm.txt"; 
		}

		///<summary>
        ///將目前或歷史警報存成檔案
        ///<param name="sender">sender</param>
		///<param name="e">e</param>
        ///</summary>
		private void DoSaveAlarm(object sender, EventArgs e)
		{
			string SaveDir;
			string Title = "";
			// The save dialog opens in the external-device folder, with a title that matches the
			// current mode.
			SaveDir = MMIApi.GetParamExternalDevice();
			if (AlarmScreen == 1)
				Title = ResMap.Lookup("MMI::Alarm::PendingSave");
			if (AlarmScreen == 2)
				Title = ResMap.Lookup("MMI::Alarm::HistorySave");
			try
			{
				string OverWriteMsg;
				// Only an OK result proceeds; a cancel skips straight to refocusing the list.
				DialogResult Result = FileDialogBox.ShowSave(Title, SaveDir, "*.*", AlarmSaveFileName);
				if (Result == DialogResult.OK)
				{
					// The alarms are fetched again from the CNC rather than read from the list
					// view, so the file holds the current data for this mode.
					TAlarmInfo[] AlarmInfos = null;
					if (AlarmScreen == 1)
						AlarmInfos = Cnc.Alarm.GetPending();
					if (AlarmScreen == 2)
						AlarmInfos = Cnc.Alarm.GetHistory();
					if (File.Exists(FileDialogBox.SelectedDirPath + "\\" + FileDialogBox.SelectedFileName))
					{
						OverWriteMsg = FileDialogBox.SelectedFileName + ResMap.Lookup("MMI::Program::OverWrite");
						// An existing file is overwritten only when the user answers Yes; any
						// other answer returns focus to the list without writing.
						if (ShowMessageBox.Show(OverWriteMsg, Title, buttons) != DialogResult.Yes)
						{
							Lst_AlarmList.Focus();
							return;
						}
					}
					// An empty file name writes nothing and shows a prompt asking for a proper
					// name instead.
					if (FileDialogBox.SelectedFileName.Length != 0)
					{
						using (StreamWriter Writer = new StreamWriter(FileDialogBox.SelectedDirPath + "\\" + FileDialogBox.SelectedFileName))
						{
							if (AlarmInfos != null)
							{
								for (int x = 0; x < AlarmInfos.Length; x++)
								{
									// Lines are written in array order, which is the reverse of
									// the on-screen order, because RefreshAlarm lists the array
									// from its last element.
									Writer.WriteLine(MMIApi.AlarmInfo(true, AlarmInfos[x]));
								}
							}
							Writer.Close();
						}
						ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::LstCopyOk") + FileDialogBox.SelectedDirPath + "\\" + FileDialogBox.SelectedFileName, Title);
					}
					else
					{
						ShowMessageBox.Show(ResMap.Lookup("MMI::InputCorrectName"), Title);
					}
				}
				Lst_AlarmList.Focus();
			}
			catch
			{
				ShowMessageBox.Show("Error: ScrAlarm => DoSaveAlarm");
			}
		}

		/// <returns>被選取的Index</returns>
		private int ListViewIndexValue()
		{
			// Returns the last entry in SelectedIndices, or -1 when nothing is selected.
			int Index;  
			ListView.SelectedIndexCollection indexes = Lst_AlarmList.SelectedIndices;
			Index = -1;
			for(int x = 0;x<indexes.Count;x++)
			{
				Index =indexes[x];
			}
			return Index;
		}

		/// <summary>
		/// 顯示選取alarm內容的詳細資訊及位置
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		public override void ScreenKeyDown(object sender, KeyEventArgs e)
		{
			// Default help page, used when a selected pending alarm cannot be matched to the
			// fetched array.
			CncHelpEventArgs HelpFile = new CncHelpEventArgs("HelpSystemAlarm.htm","");
            TAlarmInfo AlarmInfo;
            if (e.KeyData == System.Windows.Forms.Keys.F9)
            {
                if (AlarmScreen == 1)
                {
                    if (Lst_AlarmList.Items.Count > 0)
                    {
                        TAlarmInfo[] _Info = Cnc.Alarm.GetPending();
                        // The pending array is fetched again at key time, and the selected row is
                        // used only if it falls inside that array.
                        if (_Info != null && ListViewIndexValue() >= 0 && ListViewIndexValue() < _Info.Length)
                        {
                            // Rows show the array in reverse, so row r maps to index Length - r -
                            // 1. With 5 alarms, row 0 is _Info[4] and row 4 is _Info[0].
                            AlarmInfo = _Info[_Info.Length - ListViewIndexValue() - 1];
                            HelpFile = MMIApi.GetHelpData(AlarmInfo);
                        }
                        RaiseShowHelp(this, new CncHelpEventArgs(HelpFile.HelpFile, HelpFile.HelpSession));
                    }
                    else
                    {
                        RaiseShowHelp(this, new CncHelpEventArgs("HelpAlarm.htm",""));
                    }
                }
                if (AlarmScreen == 2)
                {
                    if (Lst_AlarmList.Items.Count > 0)
                    {
                        TAlarmInfo[] _Info = Cnc.Alarm.GetHistory();
                        // In history mode, when nothing is selected, the first row is selected
                        // first, so help is shown for the newest listed entry.
                        if (ListViewIndexValue() < 0 && Lst_AlarmList.Items.Count > 0)
                            Lst_AlarmList.Items[0].Selected = true;
                        if (_Info != null && ListViewIndexValue() < _Info.Length)
                        {
                            // Uses the same reverse mapping from row to array index as the pending
                            // branch.
                            AlarmInfo = _Info[_Info.Length - ListViewIndexValue() - 1];
                            HelpFile = MMIApi.GetHelpData(AlarmInfo);
                        }
                        RaiseShowHelp(this, new CncHelpEventArgs(HelpFile.HelpFile, HelpFile.HelpSession));
                    }
                    else
                    {
                        RaiseShowHelp(this, new CncHelpEventArgs("HelpAlarm.htm",""));
                    } 
                }
            }
        }

		///<summary>
        ///方法屬於ScreenBase，載入時不做任何事
        ///<param name="sender">sender</param>
		///<param name="e">e</param>
        ///</summary>
		public override void On_Load(object sender, EventArgs e)
		{
		}

        /// <summary>
        /// Refreshes the main title from the resource map whenever the screen is shown; a lookup
        /// failure is reported rather than thrown.
        /// </summary>
        public override void On_Show(object sender, ActionEventArgs e)
        {
            try
            {
                PutMainTitle(ResMap.Lookup("MMI::Alarm::Title"));
            }
            catch (Exception oEx)
            {
                ShowMessageBox.Show(oEx.Message);               
            }
        }

		/// <summary>
		/// Defers to the base class PreLoad, as the two panel-learning methods do.
		/// </summary>
		public override void InitByParent()
		{
			PreLoad();
		}

		/// <summary>
		/// Registers the menu action names this screen answers to, mapping each one to a handler.
		/// </summary>
		private void InitFenuActionDic()
		{
			AddAction("ShowMenuAlarm",new DoActionHandler(this.ShowMenuAlarm));
			// Two action names lead to the same pending-alarm handler.
			AddAction("DoShowPendingAlarm",new DoActionHandler(this.ShowMenuAlarm));
			AddAction("DoShowHistoryAlarm",new DoActionHandler(this.DoShowHistoryAlarm));
			AddAction("DoSaveAlarm",new DoActionHandler(this.DoSaveAlarm));
		}

        ///<summary>
        ///設定螢幕元件屬性及與父元間訊息溝通
        ///</summary>
		public override void InitComponent()
		{
			// isLoaded keeps the list view from being created twice if InitComponent is called
			// again.
			if (!isLoaded)
			{
				Lst_AlarmList = new ListView();
				Lst_AlarmList.Location = new System.Drawing.Point(0, 0);
				// The list is made 20 pixels taller than the screen itself.
				Lst_AlarmList.Size = new System.Drawing.Size(this.Width, this.Height+20);
				// A 12-point font scaled by ScreenStretch, so with a stretch of 1.5 the text is 18
				// points.
				Lst_AlarmList.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12* (float)MMIConfig.ScreenStretch, System.Drawing.FontStyle.Regular);
				Lst_AlarmList.FullRowSelect = true;
				Lst_AlarmList.View = System.Windows.Forms.View.Details;
				Lst_AlarmList.Text = "Lst_AlarmList";
				Lst_AlarmList.BackColor = MMIConfig.ScrAlarmBackColor;
				Lst_AlarmList.ForeColor = MMIConfig.ScrAlarmForeColor;
				Lst_AlarmList.Parent = this;

				Lst_AlarmList.SelectedIndexChanged += new System.EventHandler(this.Lst_AlarmList_SelectedIndexChanged);

				// The five columns are number, class, alarm ID, time and content. AddAlarmListItem
				// must add its sub-items in this same order.
				Lst_AlarmList.Columns.Add(ResMap.Lookup("MMI::Alarm::ID"), (50), System.Windows.Forms.HorizontalAlignment.Left);
				Lst_AlarmList.Columns.Add(ResMap.Lookup("MMI::Alarm::AlarmClass"), (80), System.Windows.Forms.HorizontalAlignment.Left);
				Lst_AlarmList.Columns.Add(ResMap.Lookup("MMI::Alarm::AlarmID"), (50), System.Windows.Forms.HorizontalAlignment.Center);
				Lst_AlarmList.Columns.Add(ResMap.Lookup("MMI::Alarm::AlarmTime"), (180), System.Windows.Forms.HorizontalAlignment.Left);
				Lst_AlarmList.Columns.Add(ResMap.Lookup("MMI::Alarm::AlarmContent"), (440), System.Windows.Forms.HorizontalAlignment.Left);
				this.On_Load(this, null);
			}
		}

		///<summary>
        ///定義繼承的ScreenName
        ///</summary>
		private void CreateScreen()
		{ 
			// Sets only the name inherited from ScreenBase.
			ScreenName = "ScrAlarm";
		}

		///<summary>
		///依ClassID取得警報類別名稱
		///</summary>
		///<return>return錯誤類型</return>
		private string GetClassIDName(EAlarmClassID ClassID)
		{
			// Class IDs not listed below, and EAlarmClassID.System, give an empty string in the
			// class column.
			string ClassIDName = "";
			switch (ClassID)
			{
				case EAlarmClassID.Compiler:
					ClassIDName = "Compiler";
					break;
				case EAlarmClassID.Coordinate:
					ClassIDName = "Coordinate";
					break;
				case EAlarmClassID.Macro:
					ClassIDName = "Macro";
					break;
				case EAlarmClassID.Motion:
					ClassIDName = "Motion";
					break;
				case EAlarmClassID.Operation:
					ClassIDName = "Operation";
					break;
				// Some labels differ from the enum names: Plc shows as "MLC", PlcHint as "MLCHint"
				// and Drv_Yaskawa_hex as "Drv_CALLENO".
				case EAlarmClassID.Plc:
					ClassIDName = "MLC";
					break;
				case EAlarmClassID.PlcHint:
					ClassIDName = "MLCHint";
					break;
				case EAlarmClassID.Spindle:
					ClassIDName = "Spindle";
					break;
				// System alarms deliberately keep the empty label.
				case EAlarmClassID.System:
					break;
				case EAlarmClassID.Message:
					ClassIDName = "Message";
					break;
				case EAlarmClassID.Servo:
					ClassIDName="Servo";
					break;
				case EAlarmClassID.SPLCA:
					ClassIDName="SPLCA";
					break;
				case EAlarmClassID.Drv_Delta:
					ClassIDName="Drv_DELTA";
					break;
				case EAlarmClassID.Drv_Yaskawa:
					ClassIDName="Drv_Yaskawa";
					break;
				case EAlarmClassID.Drv_Yaskawa_hex:
					ClassIDName="Drv_CALLENO";
					break;
			}
			return ClassIDName;
		}
		
		///<summary>
		///新增一筆警報至清單
		///</summary>
		private void AddAlarmListItem(ListView lvw_List, string ID, string ClassID, string AlarmID,
			string AlarmTime, string AlarmContent)
		{
			// The constructor text fills the first column, and the four sub-items follow in column
			// order.
			ListViewItem lvw_Item = new ListViewItem(ID);
			ListViewItem.ListViewSubItem Sub_Item1 = new ListViewItem.ListViewSubItem();
			Sub_Item1.Text = ClassID;
			ListViewItem.ListViewSubItem Sub_Item2 = new ListViewItem.ListViewSubItem();
			Sub_Item2.Text = AlarmID;
			ListViewItem.ListViewSubItem Sub_Item3 = new ListViewItem.ListViewSubItem();
			Sub_Item3.Text = AlarmTime;
			ListViewItem.ListViewSubItem Sub_Item4 = new ListViewItem.ListViewSubItem();
			Sub_Item4.Text = AlarmContent;
			lvw_Item.SubItems.Add(Sub_Item1);
			lvw_Item.SubItems.Add(Sub_Item2);
			lvw_Item.SubItems.Add(Sub_Item3);
			lvw_Item.SubItems.Add(Sub_Item4);
			lvw_List.Items.Add(lvw_Item);
		}

		///<summary>
		///更新頁面資訊顯示
		///</summary>
		private void RefreshAlarm(int AlarmType)
		{
			// AlarmType 0 loads pending alarms; any other value loads history.
			try
			{
				int ID;
				TAlarmInfo[] TmpAlarmInfo;
				if (AlarmType == 0)
					TmpAlarmInfo = Cnc.Alarm.GetPending();
				else
					TmpAlarmInfo = Cnc.Alarm.GetHistory();
				// A null array only empties the list, and nothing is left selected.
				if (TmpAlarmInfo == null)
				{
					Lst_AlarmList.Items.Clear();
					return;
				}

				Lst_AlarmList.Items.Clear();
				// BeginUpdate and EndUpdate wrap the fill so the list does not redraw for each row
				// it adds.
				Lst_AlarmList.BeginUpdate();
				for (int i = (TmpAlarmInfo.Length - 1); i >= 0; i--)
				{
					// Iterating from the end of the array puts its last element in row 0. ID is
					// the 1-based row number, not an alarm field.
					ID = (Lst_AlarmList.Items.Count + 1);
					string classID = GetClassIDName(TmpAlarmInfo[i].ClassID);
					string alarmContent = MMIApi.AlarmInfo_Ex(false,false,TmpAlarmInfo[i]);

          // Servo and drive classes show the ID in hex with an "h" suffix, so AlarmID 26 shows as
          // "1Ah"; other classes show it in decimal.
          string alarmID = (isAlarmIDDisplayByHexadecimal(TmpAlarmInfo[i].ClassID) == true) ?
                        string.Format("{0:X}", TmpAlarmInfo[i].AlarmID) + "h" : TmpAlarmInfo[i].AlarmID.ToString();

					AddAlarmListItem(Lst_AlarmList, ID.ToString(),
						classID, alarmID,
						TmpAlarmInfo[i].Time.ToString("yyyy/MM/dd HH:mm:ss"), alarmContent);
				}

				Lst_AlarmList.EndUpdate();
				Lst_AlarmList.Focus();
				// Selecting row 0 gives ScreenKeyDown a selection to map back to the last array
				// element.
				if (Lst_AlarmList.Items.Count > 0)
				{
					Lst_AlarmList.Items[0].Selected = true;
				}
			}
			catch (Exception oEx)
			{
				ShowMessageBox.Show("Error: ScrAlarm => RefreshAlarm"+ oEx.Message);
			}
		}

        /// <summary>
        /// True only for Servo, Drv_Delta, Drv_Yaskawa and Drv_Yaskawa_hex.
        /// </summary>
        private bool isAlarmIDDisplayByHexadecimal(EAlarmClassID ClassID)
		{
			switch(ClassID)
			{
				case EAlarmClassID.Servo:
				case EAlarmClassID.Drv_Delta:
				case EAlarmClassID.Drv_Yaskawa:
                case EAlarmClassID.Drv_Yaskawa_hex:
					return true;

				default:
					break;
			}

			return false;

		}


		#region EventHandler
		/// <summary>
		/// Forwards selection changes to the base class's MouseHandlerProc callback, but only when
		/// one is set.
		/// </summary>
		private void Lst_AlarmList_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (MouseHandlerProc != null)
				MouseHandlerProc();
		}
		#endregion
	}
    #endregion
    #region 共用Help tool
    /// <summary>
    /// A help window that hosts a WebBrowser and closes on Escape.
    /// </summary>
    public class Frm_Help : System.Windows.Forms.Form
    {
        double m_HStretch;
        double m_VStretch;

        System.Windows.Forms.WebBrowser Help_Browser;

        public Frm_Help()
        {
            CreateScreen();
        }

        void CreateScreen()
        {
            // The stretch factors are captured once, here, and are used both for the layout below
            // and for the cursor position in DocumentCompleted.
            m_HStretch = ReLayout.HStretch;
            m_VStretch = ReLayout.VStretch;
            Help_Browser = new WebBrowser();
            this.Help_Browser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Help_Browser.Location = new System.Drawing.Point(1, 1);
            this.Help_Browser.Name = "Help_Browser";
            this.Help_Browser.TabIndex = 0;
            this.Help_Browser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.Help_Browser_DocumentCompleted);
            // Base layout is offset 35,40 with a 724 by 450 client area, each value scaled by the
            // stretch factors, so with a stretch of 2 the area is 1448 by 900.
            this.Location = new System.Drawing.Point((int)(35 * m_HStretch), (int)(40 * m_VStretch));
            this.ClientSize = new System.Drawing.Size((int)(724 * m_HStretch), (int)(450 * m_VStretch));
            this.Controls.Add(Help_Browser);
            // KeyPreview lets the form see Escape before the browser control consumes the key.
            this.KeyPreview = true; 
            this.Text = "Cnc Help";
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Frm_Help";
        }
        protected override void Dispose(bool disposing)
        {
            // The browser is disposed before the base form is.
            Help_Browser.Dispose();
            base.Dispose(disposing);
        }
        protected override void OnClosed(System.EventArgs e)
        {
            // Moves the cursor back to the screen origin when the window closes.
            WinApi.SetCursorPos(0, 0);
            base.OnClosed(e);
        }

        public void HelpNavigate(ScreenBase.CncHelpEventArgs HelpPath)
        {
            string InnerHelpPath = "";
            // Only the last segment of the locale directory is used, so "...\Res\cht" gives "cht".
            string[] headersBeforeRes = Calleno.OpenCNC.ResMap.LocaleDirectory.Split(new char[] { '\\' });

            // A locale-specific page found through the Maker, Prd and Std roots takes precedence
            // over the common help folder.
            if(File.Exists(Paths.Res.RePath(headersBeforeRes[headersBeforeRes.Length-1] + @"\Help\" + HelpPath.HelpFile)))
            {
                if (HelpPath.HelpSession.Length == 0)
                {
                    // HelpSession, when not empty, becomes a "#" fragment that jumps to a section
                    // of the page.
                    InnerHelpPath = @"file:\\" + Paths.Res.RePath(headersBeforeRes[headersBeforeRes.Length - 1] + @"\Help\" + HelpPath.HelpFile);
                }
                else
                {
                    InnerHelpPath = @"file:\\" + Paths.Res.RePath(headersBeforeRes[headersBeforeRes.Length - 1] + @"\Help\" + HelpPath.HelpFile)
                                + "#" + HelpPath.HelpSession;
                }
            }
            else if (File.Exists(Paths.Res.RePath(@"\Common\Help\" + HelpPath.HelpFile)))
            {
                // The fallback is the shared Common\Help page, built the same way with an optional
                // fragment.
                if (HelpPath.HelpSession.Length == 0)
                {
                    InnerHelpPath = @"file:\\" + Paths.Res.RePath(@"Common\Help\" + HelpPath.HelpFile);
                }
                else
                {
                    InnerHelpPath = @"file:\\" + Paths.Res.RePath(@"Common\Help\" + HelpPath.HelpFile)
                                + "#" + HelpPath.HelpSession;
                }
            }
            // The title shows the resolved URI, or only "Cnc Help " when neither lookup found a
            // page.
            this.Text = "Cnc Help " + InnerHelpPath;
	 
				try
				{
					// If no page was found, InnerHelpPath is still empty, new Uri throws
					// UriFormatException and the catch shows the message instead.
					Help_Browser.Navigate(new Uri(InnerHelpPath));
				}
				catch (Exception ex)
				{
					// Errors are shown as text inside the browser instead of being rethrown.
					this.Help_Browser.DocumentText = (ex.Message + " " + InnerHelpPath + " not found!");
				}
		}

				/// <summary>
				/// Escape is acted on only when no earlier handler marked the key as handled. It
				/// closes the window with an OK result.
				/// </summary>
				protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
				{
					base.OnKeyDown(e);
					if (!e.Handled)
					{
						if (e.KeyCode == System.Windows.Forms.Keys.Escape)
						{
							this.DialogResult = DialogResult.OK;
							this.Close();
						}
					}
				}

        /// <summary>
        /// Runs after each page finishes loading and resets the browser to the top-left corner of
        /// the form.
        /// </summary>
        private void Help_Browser_DocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            Help_Browser.Location = new System.Drawing.Point(0, 0);

            // Only when WinOS.Ver equals 7, the cursor moves to a stretched point and two
            // mouse_event calls are sent there before the cursor is hidden.
            if (WinOS.Ver == 7)
            {
                WinApi.SetCursorPos((int)((750)*m_HStretch), (int)((70) * m_VStretch));
                WinApi.mouse_event(0x0002, 0, 0, 0, System.IntPtr.Zero);
                WinApi.mouse_event(0x0004, 0, 0, 0, System.IntPtr.Zero);
                Cursor.Hide();
            }
        }

    }
    #endregion
}
